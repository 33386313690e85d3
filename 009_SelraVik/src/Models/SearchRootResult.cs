/*
 * Accumulates trimmed RootObj entries from a root search and exposes them together with their
 * count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SelraVik.Class;

namespace SelraVik.Models
{
    public class SearchRootResult
    {
        private List<RootObj> Roots = new List<RootObj>();

        /// <summary>
        /// Returns the internal list itself, so changes made by callers show up here.
        /// </summary>
        public List<RootObj> GetRoots()
        {
            return Roots;
        }

        public void Add2Roots(string feedName, string rootName, string description)
        {
            // A blank feed or root drops the entry. The description only has to be non-null, so an
            // empty one is kept.
            if (string.IsNullOrWhiteSpace(feedName) || string.IsNullOrWhiteSpace(rootName) || description == null)
            {
                return;
            }
            feedName = feedName.Trim();
            rootName = rootName.Trim();
            description = description.Trim();

            Roots.Add(new RootObj(feedName, rootName, description));
        }

        public int GetRootsCount()
        {
            return Roots.Count;
        }
    }
}
