/*
 * Callback signature that receives a LinkActivation object.
 */
namespace ImaginationOverflow.UniversalDeepLinking
{
    public delegate void LinkActivationHandler(LinkActivation s);
}
