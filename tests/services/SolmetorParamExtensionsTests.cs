using System;
using Service.Core.Extensions;
using velvaLix;
using Xunit;
using ValueType = Service.Core.Extensions.ValueType;

namespace Program.Tests.Services
{
    public class SolmetorParamExtensionsTests
    {
        private readonly SolmetorParam _root = new SolmetorParam("Root", ParamType.Category);

        public SolmetorParamExtensionsTests()
        {
            _root.AddChild(new SolmetorParam("Width", ParamType.Integer, 640));
            _root.AddChild(new SolmetorParam("ExposureTime", ParamType.Float, 1000.5));
            _root.AddChild(new SolmetorParam("DeviceUserID", ParamType.String, "cam"));
            _root.AddChild(new SolmetorParam("ReverseX", ParamType.Boolean, false));
            _root.AddChild(new SolmetorParam("Gain", ParamType.Byte, 3));
        }

        [Fact]
        public void SetThenGet_ByValueType()
        {
            _root.SetParamNodeValue("Width", 1280);
            _root.SetParamNodeValue("Width", 4096, ValueType.Max);
            _root.SetParamNodeValue("ExposureTime", 20.25);
            _root.SetParamNodeValue("DeviceUserID", "left");
            _root.SetParamNodeValue("ReverseX", true);
            _root.SetParamNodeValue("Gain", (byte)7, ValueType.Min);

            Assert.Equal(1280, _root.GetParamNodeValue<int>("Width"));
            Assert.Equal(4096, _root.GetParamNodeValue<int>("Width", ValueType.Max));
            Assert.Equal(20.25, _root.GetParamNodeValue<double>("ExposureTime"));
            Assert.Equal("left", _root.GetParamNodeValue<string>("DeviceUserID"));
            Assert.True(_root.GetParamNodeValue<bool>("ReverseX"));
            Assert.Equal((byte)7, _root.GetParamNodeValue<byte>("Gain", ValueType.Min));
        }

        [Fact]
        public void WrongType_Throws_AndLeavesValue()
        {
            Assert.Equal("Type Error", Assert.Throws<Exception>(() => _root.GetParamNodeValue<double>("Width")).Message);
            Assert.Equal("Type Error", Assert.Throws<Exception>(() => _root.SetParamNodeValue("Width", 2.5)).Message);
            Assert.Equal("Type Error", Assert.Throws<Exception>(() => _root.GetParamNodeValue<bool>("ReverseX", ValueType.Max)).Message);
            Assert.Equal(640, _root.GetParamNodeValue<int>("Width"));
        }
    }
}
