namespace Delta.Network.Container
{
    /// <summary>
    /// BaseResponse
    /// </summary>
    [System.Serializable]
    public class BaseResponse
    {
        /// <summary>
        /// BaseContainer
        /// </summary>
        public BaseContainer __bas;

        /// <summary>
        /// ErrorContainer
        /// </summary>
        public ErrorContainer __err;
    }
}
