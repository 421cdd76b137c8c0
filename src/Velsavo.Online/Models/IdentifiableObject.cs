/*
 * Gives model classes an int Id and equality by Id alone; a null argument is never equal.
 */
using System;

namespace Velsavo.Online.Models
{
    public class IdentifiableObject<T> : IEquatable<T> where T : IdentifiableObject<T>
    {
        public int Id { get; set; }

        public bool Equals(T other)
        {
            bool eq = false;

            if (other != null)
                eq = (Id == other.Id);

            return eq;
        }
    }
}
