/*
 * Tests that the SolmetorParam extension methods reject a value type that doesn't match the node
 * and leave the stored value unchanged. The alias points ValueType at the extensions' type,
 * because "using System" would otherwise make the name mean System.ValueType.
 */
using System;
using Service.Core.Extensions;
using velvaLix;
using Xunit;
using ValueType = Service.Core.Extensions.ValueType;

namespace Program.Tests.Services
{
    public class SolmetorParamExtensionsTests
    {
        /// <summary>
        /// A fresh tree is built for each test: a Category root with an Integer Width of 640 and a
        /// Boolean ReverseX.
        /// </summary>
        private readonly SolmetorParam _root = new SolmetorParam("Root", ParamType.Category);

        public SolmetorParamExtensionsTests()
        {
            _root.AddChild(new SolmetorParam("Width", ParamType.Integer, 640));
            _root.AddChild(new SolmetorParam("ReverseX", ParamType.Boolean, false));
        }

        [Fact]
        public void WrongType_Throws_AndLeavesValue()
        {
            // Reading an Integer node as double fails with "Type Error". No conversion is tried.
            Assert.Equal("Type Error", Assert.Throws<Exception>(() => _root.GetParamNodeValue<double>("Width")).Message);
            Assert.Equal("Type Error", Assert.Throws<Exception>(() => _root.SetParamNodeValue("Width", 2.5)).Message);
            // Asking a Boolean node for ValueType.Max throws the same "Type Error" as a wrong type
            // does.
            Assert.Equal("Type Error", Assert.Throws<Exception>(() => _root.GetParamNodeValue<bool>("ReverseX", ValueType.Max)).Message);
            // The failed SetParamNodeValue call left Width at 640.
            Assert.Equal(640, _root.GetParamNodeValue<int>("Width"));
        }
    }
}
