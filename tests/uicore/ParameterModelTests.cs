using System.Linq;
using PelreRex.Controls;
using velvaLix;
using Xunit;

namespace Program.Tests.UICore
{
    public class ParameterModelTests
    {
        private readonly SolmetorParam _root = new SolmetorParam("Root", ParamType.Category);
        private readonly SolmetorParam _acquisition = new SolmetorParam("Acquisition", ParamType.Category);
        private readonly SolmetorParam _width = new SolmetorParam("Width", ParamType.Integer, 640L);
        private readonly SolmetorParam _name = new SolmetorParam("DeviceName", ParamType.String, "cam");

        public ParameterModelTests()
        {
            _acquisition.AddChild(_width);
            _root.AddChild(_acquisition);
            _root.AddChild(_name);
        }

        [Fact]
        public void TopLevelRowsAreTheRootsChildren()
        {
            var model = new ParameterModel(_root);

            Assert.True(model.HasChildren(null));
            Assert.Equal(new IParam[] { _acquisition, _name }, model.GetChildren(null).Cast<IParam>());
        }

        [Fact]
        public void ACategoryListsItsParametersAndALeafHasNone()
        {
            var model = new ParameterModel(_root);

            Assert.True(model.HasChildren(_acquisition));
            Assert.Equal(new IParam[] { _width }, model.GetChildren(_acquisition).Cast<IParam>());
            Assert.False(model.HasChildren(_width));
            Assert.Empty(model.GetChildren(_width));
        }

        [Fact]
        public void AnEmptyRootHasNoRows()
        {
            var model = new ParameterModel(new SolmetorParam("root", ParamType.Category));

            Assert.False(model.HasChildren(null));
            Assert.Empty(model.GetChildren(null));
        }
    }
}
