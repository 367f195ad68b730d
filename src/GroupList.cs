/*
 * Holds one newsletter group's address list in Em. Its blob sits under the "db/newsletter"
 * partition, with the group's row key. LoadAw sets Key, then fetches and cleans the stored text
 * into Em. SaveAw writes Em back under that Key, so a list must be loaded before it is saved.
 */
using Nsb;
using Nsb.Classes;
using System.Collections.Generic;
using System.Html;

namespace TelteTix
{
    public class GroupList : FileBlobBase
    {
        public List<string> Em;
        public string Key;
        public void LoadAw( Awaiter.Await awp, string rowKey)
        {
            Key = rowKey;
            new Awaiter.Await()
                .HandleDl("Ajax Load Error", Awaiter.Await.RethrowAw)
                .AddAw(RetrieveBlobStringAw, "db/newsletter", rowKey)
                .AddDx(aw => Em = ParseEmList.Clean((string)aw.Result))
                .Commit(awp);
        }
        public void SaveAw( Awaiter.Await awp)
        {
           new Awaiter.Await()
                .HandleDl("Ajax Load Error", Awaiter.Await.RethrowAw)
                .AddAw(StoreBlobStringAw, "db/newsletter", Key, ParseEmList.ToColumn(Em))
                .Commit(awp);
        }
        public void Remove(string key)
        {
            // Em is turned into column text so that RemoveFromList can drop the key, then parsed
            // back into a list. Only the in-memory list changes.
            Em = ParseEmList.Parse(ParseEmList.RemoveFromList(key, ParseEmList.ToColumn(Em)));
        }
    }
}
