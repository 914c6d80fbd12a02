// Stand-in for the maker's Seven.Common library (no registry serves it): only the members Welravo calls.
using System;

namespace Seven.Common.Models.Services
{
    /// <summary>
    /// A request that checks its own fields, throwing ArgumentException on a bad one.
    /// </summary>
    public abstract class Validatable
    {
        public abstract void Validate();

        protected void CheckString(string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"{name} cannot be empty.");
            }
        }
    }
}
