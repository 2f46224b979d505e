/*
 * Two-value enum choosing between the Sandbox and Production environments.
 */
namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production,
    }
}
