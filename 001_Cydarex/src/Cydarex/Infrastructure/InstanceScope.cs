/*
 * Registration lifetimes, Transient or Singleton; Transient is zero, the default.
 */
namespace Cydarex.Enums
{
    public enum InstanceScope
    {
        Transient,
        Singleton
    }
}
