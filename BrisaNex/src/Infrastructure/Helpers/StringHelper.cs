using System;
using System.Linq;

namespace BrisaNex.Infrastructure.Helpers
{
    public static class StringHelper
    {
        private const string Characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
        private static readonly Random Random = new Random();

        /// <summary>
        /// Random capital letters and digits, e.g. for a file name that should not clash.
        /// </summary>
        public static string GetRandomString(int length)
        {
            lock (Random)
            {
                return new string(Enumerable.Range(0, length).Select(i => Characters[Random.Next(Characters.Length)]).ToArray());
            }
        }
    }
}
