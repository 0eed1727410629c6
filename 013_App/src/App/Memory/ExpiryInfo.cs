/*
 * Holds one fixed calendar date as a static read-only value.
 */
using System;

namespace App.Memory
{
    internal class ExpiryInfo
    {
        public static readonly DateTime ExpiryDate = new System.DateTime(2026, 5, 21);
    }
}
