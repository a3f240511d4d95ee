namespace welviza
{
    /// <summary>
    /// Whether an iPhone is connected by USB, and the state of its driver.
    /// </summary>
    public enum IPhoneUSBStatus
    {
        CONNECTED_OK,
        CONNECTED_ERR_DRIVER,
        CONNECTED_NO_DRIVER,
        NO_DEVICE_HAS_DRIVER,
        NO_DEVICE_NO_DRIVER,
        NO_DEVICE_ERR_DRIVER,
        UNKNOWN_HAS_DRIVER,
        UNKNOWN_NO_DRIVER,
        UNKNOWN_ERR_DRIVER,
    }
}
