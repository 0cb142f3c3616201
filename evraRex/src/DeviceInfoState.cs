namespace evraRex
{
    /// <summary>
    /// What a tree row is: a network adapter, or a camera and how it can be reached.
    /// </summary>
    public enum DeviceInfoState
    {
        NetworkAdaptor,
        Success,
        AlreadyOpen,
        NotSameSubnet,
        DuplicateIP
    }
}
