/*
 * Declares the RPC invoke method kinds, of which only Nothing (zero) exists.
 */
namespace MrsFoundationLibrary.RPC
{
    public enum MrsRpcInvokeMethodType
    {
        Nothing = 0,

    }
}
