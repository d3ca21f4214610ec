/*
 * Tests three parts of the library that need no ribbon. SQLiteHelper insert, update, delete and
 * JSON reads must keep values containing quotes intact. CommonTool.zip and unzip must honour
 * passwords. A saved Asset must read back, rebuild its files from its zip and delete itself
 * completely.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PPTZS.Tests
{
    public class LibraryTests
    {
        public LibraryTests()
        {
            TestEnv.Init();
        }

        [Fact]
        public void DatabaseHoldsTheDefaultGroupAndKeepsQuotedValues()
        {
            SQLiteHelper db = SQLiteHelper.Instance;
            // Group 0 is the default group; count(*) comes back as a long, hence 1L.
            Assert.Equal(1L, db.ExecuteScalar("select count(*) from assetType where id=0"));
            var values = new Dictionary<string, string> { { "title", "it's \"quoted\"" } };
            Assert.True(db.Insert("assetType", values));
            int id = Convert.ToInt32(db.ExecuteScalar("select max(id) from assetType"));
            // GetJson yields a JSON array of row objects, and the title containing both kinds of
            // quote must come back unchanged.
            Assert.Equal("it's \"quoted\"", (string)JArray.Parse(db.GetJson("select id,title from assetType where id=" + id))[0]["title"]);

            values["title"] = "o'clock";
            Assert.True(db.Update("assetType", values, "id=" + id));
            Assert.Equal("o'clock", db.ExecuteScalar("select title from assetType where id=" + id));
            // Update and Delete return false when no row matches, so a second delete of the same
            // id fails, and an empty result reads as "[]".
            Assert.False(db.Update("assetType", values, "id=-5"));
            Assert.True(db.Delete("assetType", "id=" + id));
            Assert.False(db.Delete("assetType", "id=" + id));
            Assert.Equal("[]", db.GetJson("select * from assetType where id=" + id));
        }

        [Fact]
        public void ZipKeepsItsPasswordAndZipsAFolderIntoItself()
        {
            string dir = Path.Combine(TestEnv.Dir, Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "1.jpg"), "one");
            File.WriteAllText(Path.Combine(dir, "2.jpg"), "two");

            string locked = Path.Combine(TestEnv.Dir, Path.GetRandomFileName() + ".zip");
            CommonTool.zip(new ArrayList { Path.Combine(dir, "1.jpg") }, locked, "secret");
            // Any exception is accepted for a wrong password; the right one must extract the
            // original content.
            Assert.ThrowsAny<Exception>(() => CommonTool.unzip(locked, Path.Combine(dir, "wrong"), "guess"));
            CommonTool.unzip(locked, Path.Combine(dir, "right"), "secret");
            Assert.Equal("one", File.ReadAllText(Path.Combine(dir, "right", "1.jpg")));

            string inside = Path.Combine(dir, "upload.zip");
            // The archive is written inside the folder it zips; unzipped, it must give only the
            // two jpg files at top level, not itself.
            CommonTool.zip(dir, inside, "");
            CommonTool.unzip(inside, Path.Combine(dir, "out"), "");
            Assert.Equal(new[] { "1.jpg", "2.jpg" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(dir, "out")), Path.GetFileName));
        }

        [Fact]
        public void SavedAssetReadsBackVerifiesFromItsZipAndDeletes()
        {
            var app = TestEnv.OpenDeck(TestEnv.UniqueDeck());
            app.SelectSlides(1, 2);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // fromPPT runs under pt-BR, a culture that writes decimals with a comma, and the
            // culture is restored straight after.
            CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
            Asset asset = Asset.fromPPT();
            CultureInfo.CurrentCulture = culture;
            asset.row.title = "first";
            Assert.True(asset.save());
            asset.row.title = "two 'slides'";
            asset.row.note = "note";
            // Saving again with a new title must update the same row, so the SHA-1 still matches
            // one row and the id is kept.
            Assert.True(asset.save());
            Assert.Equal(1L, SQLiteHelper.Instance.ExecuteScalar("select count(*) from assets where sha1='" + asset.row.sha1 + "'"));
            int id = asset.row.id;

            Asset back = Asset.fromData(id);
            Assert.IsType<SlideAsset>(back);
            Assert.Equal(asset.row.sha1, back.row.sha1);
            Assert.Equal("two 'slides'", back.row.title);
            Assert.Equal(2, back.row.slideCount);
            Assert.Equal(12, back.row.pv);
            // The password is derived from the SHA-1, so it can be recomputed rather than stored.
            Assert.Equal(CommonTool.getPasswordFromSha1(back.row.sha1), back.row.password);

            Directory.Delete(back.UnpackDir, true);
            // With the unpack folder removed, verify must rebuild the main file and both kinds of
            // thumbnail from the zip, leaving only the one presentation open.
            Assert.True(back.verify());
            Assert.Equal(1, app.Presentations.Count);
            Assert.True(File.Exists(back.MainFile));
            Assert.All(back.SlideThumbs, f => Assert.True(File.Exists(f)));
            Assert.All(back.RibbonThumbs, f => Assert.True(File.Exists(f)));

            // Delete must remove the zip, the unpack folder and the row, after which fromData
            // returns null.
            back.delete();
            Assert.False(File.Exists(back.ZipFile));
            Assert.False(Directory.Exists(back.UnpackDir));
            Assert.Null(Asset.fromData(id));
        }
    }
}
