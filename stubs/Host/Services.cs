// Stand-in for the host framework (not the real host): the configuration and parameter data servers a host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

namespace DRAVEVIO.PCM.Services
{
    /// <summary>
    /// Configuration data server: keeps the root IED object and the instances (name to type) of each IED node,
    /// stores a copy of them on request and raises the resync event.
    /// </summary>
    public class ConfigurationDataServer : IPCMConfigurationDataServer
    {
        private readonly Dictionary<Guid, IIED> rootIeds = new Dictionary<Guid, IIED>();
        private readonly Dictionary<Guid, SortedDictionary<string, string>> instances = new Dictionary<Guid, SortedDictionary<string, string>>();
        private readonly Dictionary<Guid, SortedDictionary<string, string>> stored = new Dictionary<Guid, SortedDictionary<string, string>>();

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

        /// <summary>The instances of the IED node, instance name to type name; empty at first.</summary>
        public IDictionary<string, string> GetInstances(IPCMNavigatorStructureObject iedNso)
        {
            SortedDictionary<string, string> held;
            if (!instances.TryGetValue(iedNso.GuidValue, out held))
                instances.Add(iedNso.GuidValue, held = new SortedDictionary<string, string>());
            return held;
        }

        /// <summary>Stores a copy of the IED node's instances.</summary>
        public void Store(IPCMNavigatorStructureObject iedNso)
        {
            stored[iedNso.GuidValue] = new SortedDictionary<string, string>(GetInstances(iedNso));
        }

        /// <summary>The instances last stored for the IED node, or null when never stored.</summary>
        public IDictionary<string, string> GetStoredInstances(IPCMNavigatorStructureObject iedNso)
        {
            SortedDictionary<string, string> copy;
            return stored.TryGetValue(iedNso.GuidValue, out copy) ? copy : null;
        }

        /// <summary>The IED node's instances, one "name: type" line each, those not stored marked.</summary>
        public string Print(IPCMNavigatorStructureObject iedNso)
        {
            IDictionary<string, string> copy = GetStoredInstances(iedNso) ?? new Dictionary<string, string>();
            return string.Concat(GetInstances(iedNso).Select(i => i.Key + ": " + i.Value
                + (copy.Contains(i) ? "" : " (not stored)") + Environment.NewLine));
        }
    }

    /// <summary>
    /// Parameter data server: keeps one edited parameter per node and native name, the source signals of each
    /// IED node (a source parameter and the target parameters its value is copied to), and raises the change event.
    /// </summary>
    public class ParameterDataServer : IParameterDataServer
    {
        private readonly Dictionary<string, EditedParameter> parameters = new Dictionary<string, EditedParameter>();
        private readonly Dictionary<Guid, Dictionary<string, List<string>>> sourceSignals = new Dictionary<Guid, Dictionary<string, List<string>>>();

        public event EditedParameterEventHandler editedParameterChanged;

        /// <summary>The node's edited parameter of that name, created (with no value) on first request.</summary>
        public IEditedParameter GetEditedParameter(IPCMNavigatorStructureObject nso, string nativeName, bool flag)
        {
            string key = nso.GuidValue + "/" + nativeName;
            EditedParameter parameter;
            if (!parameters.TryGetValue(key, out parameter))
            {
                parameter = new EditedParameter(this, nso, nativeName);
                parameters.Add(key, parameter);
            }
            return parameter;
        }

        /// <summary>The IED node's source signals: source parameter to its target parameters; empty at first.</summary>
        public Dictionary<string, List<string>> GetSourceSignals(IPCMNavigatorStructureObject iedNso)
        {
            Dictionary<string, List<string>> signals;
            if (!sourceSignals.TryGetValue(iedNso.GuidValue, out signals))
                sourceSignals.Add(iedNso.GuidValue, signals = new Dictionary<string, List<string>>());
            return signals;
        }

        /// <summary>Adds a target parameter to a source parameter of the IED node.</summary>
        public void AddSourceSignal(IPCMNavigatorStructureObject iedNso, string source, string target)
        {
            Dictionary<string, List<string>> signals = GetSourceSignals(iedNso);
            if (!signals.ContainsKey(source))
                signals.Add(source, new List<string>());
            signals[source].Add(target);
        }

        /// <summary>Raises editedParameterChanged.</summary>
        public void Raise(string nativeName, IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string computerName)
        {
            editedParameterChanged?.Invoke(nativeName, nso, oldValue, newValue, userName, computerName);
        }
    }

    /// <summary>The edited value of one parameter; setting it raises its server's editedParameterChanged, as an edit does.</summary>
    public class EditedParameter : IEditedParameter
    {
        private readonly ParameterDataServer owner;
        private readonly IPCMNavigatorStructureObject nso;
        private readonly string nativeName;
        private object value;

        public EditedParameter(ParameterDataServer owner = null, IPCMNavigatorStructureObject nso = null, string nativeName = null)
        {
            this.owner = owner;
            this.nso = nso;
            this.nativeName = nativeName;
        }

        public object GetValue()
        {
            return value;
        }

        public void SetValue(object value)
        {
            object oldValue = this.value;
            this.value = value;
            owner?.Raise(nativeName, nso, oldValue, value, Environment.UserName, Environment.MachineName);
        }
    }
}
