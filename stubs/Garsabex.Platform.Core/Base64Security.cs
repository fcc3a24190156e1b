/*
 * Stand-in ISecurity for the example and the tests; the platform hands in its own. It is no real
 * encryption: a stored value is plain Base64 of the UTF-8 text.
 */
using System;
using System.Text;
using Garsabex.Common.Core.Interfaces;

namespace Garsabex.Common.Core
{
    public class Base64Security : ISecurity
    {
        public string Decrypt(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
    }
}
