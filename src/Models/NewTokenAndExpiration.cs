/*
 * Pairs a token string with its expiration time and has no behaviour.
 */
using System;

namespace JalsaLor.Models
{
    public class NewTokenAndExpiration
    {
        public string Token { get; set; }
        public DateTime TokenExpiration { get; set; }
    }
}
