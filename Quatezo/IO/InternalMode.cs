/*
 * Declares an internal enum with six members, valued 0 to 5.
 */
namespace Quatezo.IO {
    internal enum InternalMode { First, Second, Third, Fourth, Fifth, Sixth }
}
