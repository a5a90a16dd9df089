// Stand-in for the host framework (not the real host): the configuration and parameter data servers a host registers.
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

namespace DRAVEVIO.PCM.Services
{
    /// <summary>Configuration data server: keeps the root IED object of each node and raises the resync event.</summary>
    public class ConfigurationDataServer : IPCMConfigurationDataServer
    {
        private readonly Dictionary<Guid, IIED> rootIeds = new Dictionary<Guid, IIED>();

        public event CDSResyncControlsEventHandler CDSResyncControlsEvent;

        /// <summary>The root IED object stored for the node, or null.</summary>
        public IIED GetRootIEDObject(IPCMNavigatorStructureObject nso)
        {
            IIED ied;
            return rootIeds.TryGetValue(nso.GuidValue, out ied) ? ied : null;
        }

        /// <summary>Stores the root IED object of the node.</summary>
        public void SetRootIEDObject(IPCMNavigatorStructureObject nso, IIED ied)
        {
            rootIeds[nso.GuidValue] = ied;
        }

        /// <summary>Raises CDSResyncControlsEvent.</summary>
        public void Raise(IPCMTool originatorTool, Guid rootObjectId)
        {
            CDSResyncControlsEvent?.Invoke(originatorTool, rootObjectId);
        }
    }

    /// <summary>Parameter data server: keeps one edited parameter per node and native name, and raises the change event.</summary>
    public class ParameterDataServer : IParameterDataServer
    {
        private readonly Dictionary<string, EditedParameter> parameters = new Dictionary<string, EditedParameter>();

        public event EditedParameterEventHandler editedParameterChanged;

        /// <summary>The node's edited parameter of that name, created (with no value) on first request.</summary>
        public IEditedParameter GetEditedParameter(IPCMNavigatorStructureObject nso, string nativeName, bool flag)
        {
            string key = nso.GuidValue + "/" + nativeName;
            EditedParameter parameter;
            if (!parameters.TryGetValue(key, out parameter))
            {
                parameter = new EditedParameter();
                parameters.Add(key, parameter);
            }
            return parameter;
        }

        /// <summary>Raises editedParameterChanged.</summary>
        public void Raise(string nativeName, IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string computerName)
        {
            editedParameterChanged?.Invoke(nativeName, nso, oldValue, newValue, userName, computerName);
        }
    }

    /// <summary>The edited value of one parameter.</summary>
    public class EditedParameter : IEditedParameter
    {
        private object value;

        public object GetValue()
        {
            return value;
        }

        public void SetValue(object value)
        {
            this.value = value;
        }
    }
}
