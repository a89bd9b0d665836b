/*
 * Attribute holding a flag and a token-name string; the token name defaults to "Bearer" when the
 * constructor omits it.
 */
using System;

namespace Peach.Core.ApiGenerator.Server
{
    public class AuthRequiredAttribute : Attribute
    {
        public bool _answer { get; set; }
        public string _tokenName { get; set; }

        public AuthRequiredAttribute(bool answer, string tokenName = "Bearer")
        {
            this._answer = answer;
            this._tokenName = tokenName;
        }
    }
}
