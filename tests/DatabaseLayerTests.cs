using System;
using BLUE.DB.Generic;
using BLUE.Global.Abstract;
using Xunit;

namespace Enterprise.Tests
{
    public class DatabaseLayerTests
    {
        [Fact]
        public void LicenceCheckFindsNoHardwareKey()
        {
            KilidInfo info = SecurityDAO.GetKilidInfo();

            Assert.False(info.KilidHast);
            Assert.Equal((int)ErrorCode.CannotFindDevice, info.ErrorCode);
        }
    }
}
