// Stand-in for the relay (the device, not a real one) and the host's communication service that reaches it:
// each IED's parameter values and files, loaded from an XML file; in process, no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.PCMInterfaces.Communication
{
    /// <summary>The host's communication service: parameter and file access to the device of an IED node.</summary>
    public interface IPCMCommunicationServer
    {
        /// <summary>True when the node's device answers, false when it is offline, null when the node has none.</summary>
        bool? IsOnline(IPCMNavigatorStructureObject nso);

        void Connect(IPCMNavigatorStructureObject nso);

        void Disconnect(IPCMNavigatorStructureObject nso);

        PCMParameterDescription[] ReadParameters(IPCMNavigatorStructureObject nso, IEnumerable<string> names);

        void WriteParameters(IPCMNavigatorStructureObject nso, IEnumerable<PCMParameterDescription> parameters);

        byte[] ReadFile(IPCMNavigatorStructureObject nso, string path);

        void WriteFile(IPCMNavigatorStructureObject nso, string path, byte[] content);
    }
}

namespace DRAVEVIO.PCM.Services
{
    /// <summary>
    /// Communication service over the devices of a file:
    /// &lt;Devices&gt;&lt;Device ied="caption" online="true"&gt;&lt;Parameter name="" value=""/&gt;&lt;File name=""&gt;text&lt;/File&gt;...
    /// and fault records, &lt;FaultRecord row="1"&gt;&lt;Parameter name="LD0.FLTMSTA1.…" value=""/&gt;…&lt;/FaultRecord&gt;.
    /// </summary>
    public class CommunicationServer : IPCMCommunicationServer
    {
        private readonly Dictionary<string, Device> devices = new Dictionary<string, Device>();

        public CommunicationServer(string devicesFile)
        {
            var doc = new XmlDocument();
            doc.Load(devicesFile);
            foreach (XmlElement d in doc.DocumentElement.SelectNodes("Device"))
            {
                var device = new Device { Online = d.GetAttribute("online") == "true" };
                foreach (XmlElement r in d.SelectNodes("FaultRecord"))
                    device.FaultRecords[r.GetAttribute("row")] = r.SelectNodes("Parameter").Cast<XmlElement>().ToDictionary(p => p.GetAttribute("name"), p => (object)p.GetAttribute("value"));
                foreach (XmlElement p in d.SelectNodes("Parameter"))
                    device.Write(p.GetAttribute("name"), p.GetAttribute("value"));
                foreach (XmlElement f in d.SelectNodes("File"))
                    device.Files[f.GetAttribute("name")] = Encoding.UTF8.GetBytes(f.InnerText);
                devices[d.GetAttribute("ied")] = device;
            }
        }

        /// <summary>The device of the IED node of that caption, or null.</summary>
        public Device this[string iedCaption] => devices.TryGetValue(iedCaption, out Device device) ? device : null;

        public bool? IsOnline(IPCMNavigatorStructureObject nso) => this[nso.Caption]?.Online;

        public void Connect(IPCMNavigatorStructureObject nso) => Reachable(nso).Connected = true;

        public void Disconnect(IPCMNavigatorStructureObject nso) => Reachable(nso).Connected = false;

        /// <summary>The stored values; a name the device does not have fails the read.</summary>
        public PCMParameterDescription[] ReadParameters(IPCMNavigatorStructureObject nso, IEnumerable<string> names)
        {
            Device device = Reachable(nso);
            return names.Select(name => device.Parameters.TryGetValue(name, out object value)
                ? new PCMParameterDescription(name, value)
                : throw new ArgumentException(nso.Caption + " has no parameter " + name)).ToArray();
        }

        public void WriteParameters(IPCMNavigatorStructureObject nso, IEnumerable<PCMParameterDescription> parameters)
        {
            Device device = Reachable(nso);
            foreach (PCMParameterDescription p in parameters)
                device.Write(p.Name, p.Value);
        }

        public byte[] ReadFile(IPCMNavigatorStructureObject nso, string path)
        {
            return Reachable(nso).Files.TryGetValue(path, out byte[] content) ? content : throw new ArgumentException(nso.Caption + " has no file " + path);
        }

        public void WriteFile(IPCMNavigatorStructureObject nso, string path, byte[] content) => Reachable(nso).Files[path] = content;

        private Device Reachable(IPCMNavigatorStructureObject nso)
        {
            Device device = this[nso.Caption];
            if (device == null || !device.Online)
                throw new InvalidOperationException(nso.Caption + " is offline");
            return device;
        }
    }

    /// <summary>A relay: online state, connection, parameter values and files.</summary>
    public class Device
    {
        public bool Online { get; set; }

        public bool Connected { get; set; }

        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();

        /// <summary>The parameter that selects the fault record row that LD0.FLTMSTA1.* present.</summary>
        public const string SelectedFaultRecord = "LD0.FLTMSTA1.SelRow.Oper.ctlVal";

        /// <summary>The fault records by row number: the values a row presents while it is selected.</summary>
        public Dictionary<string, Dictionary<string, object>> FaultRecords { get; } = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>Stores the value; selecting a fault record row presents that row's values.</summary>
        public void Write(string name, object value)
        {
            Parameters[name] = value;
            if (name == SelectedFaultRecord && FaultRecords.TryGetValue(Convert.ToString(value), out Dictionary<string, object> record))
                foreach (KeyValuePair<string, object> v in record)
                    Parameters[v.Key] = v.Value;
        }
    }
}
