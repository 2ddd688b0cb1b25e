using SytaRen.TransferModel.Utilities;

namespace SytaRen.TransferModel.Extensions
{
    /// <summary>
    /// A set of extensions for IIdentity object types.
    /// </summary>
    public static class IIdentityExtensions
    {
        /// <summary>
        /// Compares two identity objects to check if they have the same id and equal types.
        ///
        /// Since the birthday paradox describes that identities will be effectively unique,
        /// an assumption is made that ids are unique along with it's type in a project's context.
        /// </summary>
        /// <param name="current">The current identity object we are comparing from.</param>
        /// <param name="other">The other object we are comparing with.</param>
        /// <returns>True if the types and ids are equal.</returns>
        public static bool IdentityEquals(this IIdentity current, object other)
        {
            if (other == null)
            {
                return false;
            }

            // Types must match exactly, so a subclass with the same id is never equal to its base
            // type.
            if (current.GetType() != other.GetType())
            {
                return false;
            }

            // The cast holds only because other has the same runtime type as an IIdentity.
            return current.Id == ((IIdentity) other).Id;
        }
    }
}
