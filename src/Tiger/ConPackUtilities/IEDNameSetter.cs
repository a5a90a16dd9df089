using System;
using System.Windows.Forms;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.ObjectTypes.FI.Tiger.ConPackUtilities
{
    /// <summary>
    /// Dialog that sets the IED name (SCL technical key) of a node.
    /// </summary>
    public class IEDNameSetter : Form
    {
        public bool Initialize(IPCMNavigatorStructureObject nso, bool flag)
        {
            throw new NotImplementedException();
        }
    }
}
