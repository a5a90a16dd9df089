using System;
using System.Collections;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.CDS
{
    /// <summary>
    /// CDS type data of an IED: housings, hardware modules, function blocks and the IED descriptor.
    /// </summary>
    public class CDSTypeDataDispatcher : IPCMCDSTypeData
    {
        /// <summary>Function blocks found without a description.</summary>
        public List<string> missingFBDescs = new List<string>();

        public IDictionary FunctionBlockTypes { get; } = new Hashtable();

        public IDictionary HardwareModuleTypes { get; } = new Hashtable();

        public IDictionary HousingTypes { get; } = new Hashtable();

        public IIEDTypeDescriptor IEDTypeDescriptor { get; protected set; }

        public void InitializeTypeData(IPCMNavigatorStructureObject nso)
        {
            throw new NotImplementedException();
        }
    }
}
