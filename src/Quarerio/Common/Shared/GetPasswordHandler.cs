/*
 * Callback type that returns a user type and a password through out parameters.
 */
using System;

namespace Quarerio.Common.Shared
{
    public delegate void GetPasswordHandler(out UserType userType, out String password);
}
