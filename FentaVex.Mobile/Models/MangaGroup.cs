/*
 * Groups mangas by their Website into name-sorted lists. A MangaGroup is itself the list of its
 * mangas, and its Name holds their shared Website.
 */
using FentaVex.Core.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FentaVex.Mobile.Models
{
    public class MangaGroup : List<Manga>
    {
        public string Name { get; set; }

        public static List<MangaGroup> CreateGroupList(IList<Manga> mangas)
        {
            // Null or empty input gives an empty list rather than null.
            if (mangas == null || mangas.Count == 0)
            {
                return new List<MangaGroup>();
            }
            var dict = new Dictionary<string, MangaGroup>();
            foreach (var manga in mangas)
            {
                if (dict.ContainsKey(manga.Website))
                {
                    dict[manga.Website].Add(manga);
                }
                else
                {
                    dict[manga.Website] = new MangaGroup
                    {
                        Name = manga.Website
                    };
                    dict[manga.Website].Add(manga);
                }
            }
            // Groups are ordered by name, and each group's mangas by their own Name, both with
            // culture-aware string.Compare. For example, sites B, A, B give group A with one
            // manga, then group B with two.
            var list = dict.Select(x => x.Value).ToList();
            list.Sort((x, y) => string.Compare(x.Name, y.Name));
            foreach (var group in list)
            {
                group.Sort((x, y) => string.Compare(x.Name, y.Name));
            }
            return list;
        }
    }
}
