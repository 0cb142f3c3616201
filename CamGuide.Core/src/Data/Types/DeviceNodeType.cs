/*
 * Node kinds: a generic category, then a category and a device for each interface.
 */
namespace CamGuide.Core.Data.Types
{
public enum DeviceNodeType
    {
        Category,
        GigECategory,
        GigEDev,
        U3VCategory,
        U3VDev,
        CXPCategory,
        CXPDev,
    }
}
