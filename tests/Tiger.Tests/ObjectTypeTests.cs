/*
 * Checks how the object type is set up and described. This covers the removal of old design
 * folders on load, its name, caption, icon and accepted parents per structure, and its property
 * descriptors and attributes. It also covers the checks that run when IEDType or SCLTechnicalKey
 * is changed. Each test reloads the sample project; the cleanup test writes its files before that
 * load so the load finds them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using TigerHost;
using Xunit;

namespace Tiger.Tests
{
    /// <summary>Initialise, describe, properties and property changes.</summary>
    public class ObjectTypeTests
    {
        [Fact]
        public void InitializeCleansOldSubTypeFilesOnceWhenTheMarkerIsThere()
        {
            // Builds an old version folder, a current one and the marker file before loading,
            // since loading is where the cleanup runs.
            string designs = Path.Combine(Sample.DataLocation, "FIConPackImportedCID", "RET620A", "Application Designs");
            Directory.CreateDirectory(Path.Combine(designs, "1.2"));
            Directory.CreateDirectory(Path.Combine(designs, "3.0"));
            File.WriteAllText(Path.Combine(designs, "1.2", "old.xml"), "");
            File.WriteAllText(Path.Combine(designs, "3.0", "kept.xml"), "");
            File.WriteAllText(Path.Combine(designs, "upda2_0a.txt"), "");

            Sample.Load();

            // Only the file in 1.2 is deleted; the file in 3.0 stays, and the marker file is
            // removed as well.
            Assert.False(File.Exists(Path.Combine(designs, "1.2", "old.xml")));
            Assert.True(File.Exists(Path.Combine(designs, "3.0", "kept.xml")));
            Assert.False(File.Exists(Path.Combine(designs, "upda2_0a.txt")));
        }

        [Fact]
        public void DescribesTheTypeFromResourcesAndInstalledFiles()
        {
            Sample.Load();
            var tiger = Program.ObjectType;

            Assert.Equal("RET620A", tiger.Name);
            Assert.Equal(DataStructureObjectType.DSO_IED, tiger.Type);
            Assert.Equal("caption", tiger.Caption);
            Assert.Equal("Group", tiger.Group);
            // The icon is disposed after its width is read.
            using (var icon = tiger.Icon)
                Assert.Equal(16, icon.Width);
            // Accepted parents depend on the structure: two for the product structure, one for
            // SCL, and null, not an empty array, for a structure without an entry.
            Assert.Equal(new[] { DataStructureObjectType.DSO_SUBNETWORK, DataStructureObjectType.DSO_BAY }, tiger.GetAcceptedParentsByType(DataStructureType.ENUM_PRODUCT_STRUCTURE));
            Assert.Equal(new[] { DataStructureObjectType.DSO_IEDGROUP }, tiger.GetAcceptedParentsByType(DataStructureType.ESTRUCTURE_SCL));
            Assert.Null(tiger.GetAcceptedParentsByType(DataStructureType.ParameterBase));
            Assert.NotEmpty(tiger.SupportedProtocols);
        }

        [Fact]
        public void PropertiesHaveLocalizedNamesAndOnlyTheTypesRevisionStaysBrowsable()
        {
            Sample.Load();
            var tiger = Program.ObjectType;
            PCMNavigatorStructureObject ied = Program.Node("IED1");

            // Through the interface, the descriptors carry localized display names such as Last
            // Write Data.
            PropertyDescriptorCollection properties = ((IPCMObjectType)tiger).GetProperties(ied);
            Assert.Contains("Last Write Data", properties.Cast<PropertyDescriptor>().Select(p => p.DisplayName));
            Assert.NotNull(tiger.GetProperties(ied));

            // After this call only the revision property named after this type stays browsable;
            // the one named for RET615A is hidden.
            tiger.InitializePropertyAttributes(ied.Dso, tiger);
            Assert.Contains(BrowsableAttribute.Yes, ied.Dso.GetPropertySpec("RevisionRET620A").Attributes);
            Assert.Contains(BrowsableAttribute.No, ied.Dso.GetPropertySpec("RevisionRET615A").Attributes);
        }

        [Fact]
        public void IedTypeIsNormalisedOrResetToItsDefault()
        {
            Sample.Load();
            PCMNavigatorStructureObject ied = Program.Node("IED1");

            // The value is matched without regard to case and stored upper case, so ret620a
            // becomes RET620A.
            Program.ChangeProperty(ied, "IEDType", "ret620a");
            Assert.Equal("RET620A", ied.Dso.GetPropertyValue("IEDType"));

            // An unknown type throws nothing: the value goes back to the default RET620A and a
            // message names the bad value.
            Program.ChangeProperty(ied, "IEDType", "XYZ");
            Assert.Equal("RET620A", ied.Dso.GetPropertyValue("IEDType"));
            Assert.Contains(PCMToolMessage.Messages, m => m.Message.StartsWith("XYZ is not a valid property for"));
        }

        [Fact]
        public void TechnicalKeyRules()
        {
            Sample.Load();
            PCMNavigatorStructureObject ied = Program.Node("IED1");

            // Each broken rule throws a plain Exception: empty, a hyphen, a leading digit and 21
            // characters. The IedName message is compared only by its start.
            Assert.Equal("Please enter the Technical Key.", Assert.Throws<Exception>(() => Program.ChangeProperty(ied, "SCLTechnicalKey", "")).Message);
            Assert.StartsWith("IedName : {0} IEDName is not valid.", Assert.Throws<Exception>(() => Program.ChangeProperty(ied, "SCLTechnicalKey", "Bay-1")).Message);
            Assert.StartsWith("IedName : {0} IEDName is not valid.", Assert.Throws<Exception>(() => Program.ChangeProperty(ied, "SCLTechnicalKey", "1Bay")).Message);
            Assert.Equal("Too many characters.", Assert.Throws<Exception>(() => Program.ChangeProperty(ied, "SCLTechnicalKey", new string('A', 21))).Message);
            // Letters, digits and underscore pass, and on Bay1 even a hyphenated value with a
            // leading digit is accepted.
            Program.ChangeProperty(ied, "SCLTechnicalKey", "Bay_1");
            Program.ChangeProperty(Program.Node("Bay1"), "SCLTechnicalKey", "1-not-checked");
        }
    }
}
