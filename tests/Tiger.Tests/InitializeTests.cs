using System;
using System.IO;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes.FI;
using DRAVEVIO.PCM.PCMInterfaces;
using Xunit;

namespace Tiger.Tests
{
    public class InitializeTests
    {
        [Fact]
        public void InitializedObjectTypeDescribesItself()
        {
            var kernel = new PCMKernel { ProductID = "PCM600", PCMFrameVersion = new Version(2, 5), PCMDataLocation = Path.GetTempPath() };
            var tiger = new TigerObject();
            ((IPCMObjectType)tiger).Initialize(kernel);

            Assert.Equal("RET620A", tiger.Name);
            Assert.Equal(DataStructureObjectType.DSO_IED, tiger.Type);
            Assert.Equal("caption", tiger.Caption);
            Assert.NotNull(tiger.GetProperties((IPCMNavigatorStructureObject)null));
        }
    }
}
