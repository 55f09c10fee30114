using System;
using System.Collections.Generic;
using System.IO;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The index folder every part of the product uses (CommonApplicationData/OblanexDB): emptied
    /// before a test, and read back after it.
    /// </summary>
    public static class IndexFolder
    {
        public static readonly string Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "OblanexDB");

        public static void Clear()
        {
            System.IO.Directory.CreateDirectory(Path);
            foreach (string f in System.IO.Directory.GetFiles(Path))
                File.Delete(f);
        }

        /// <summary>The live documents of the index, by their stored path.</summary>
        public static Dictionary<string, List<Document>> Documents()
        {
            var docs = new Dictionary<string, List<Document>>();
            using (DirectoryReader reader = DirectoryReader.Open(FSDirectory.Open(Path)))
            {
                IBits live = MultiFields.GetLiveDocs(reader);
                for (int i = 0; i < reader.MaxDoc; i++)
                {
                    if (live != null && !live.Get(i)) continue;
                    Document doc = reader.Document(i);
                    if (!docs.ContainsKey(doc.Get("path"))) docs[doc.Get("path")] = new List<Document>();
                    docs[doc.Get("path")].Add(doc);
                }
            }
            return docs;
        }
    }
}
