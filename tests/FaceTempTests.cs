/*
 * Tests the face template service against the reset test database. It covers adding single
 * templates and lists, updating one or many, and reading by id, where clause or chosen columns. It
 * also covers counting templates per user and per PIN, deleting by id, where text or PIN list, and
 * setting the migration flag. Face builds a valid template whose Size is its byte count. AddFaces
 * gives the later tests the same four rows, and Ids reads TEMPLATEID through GetFields for a where
 * clause.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using OBMEVAN.Data.IDAL;
using OBMEVAN.Data.Model;
using Xunit;

namespace OBMEVAN.Data.SqlDbDAL.Tests
{
    public class FaceTempTests
    {
        private readonly IFaceTemp faces = Host.Service<IFaceTemp>();

        public FaceTempTests()
        {
            Host.Reset();
        }

        private static FaceTemp Face(int userId, string pin, int faceId, params byte[] template)
        {
            return new FaceTemp { UserId = userId, Pin = pin, FaceId = faceId, Size = template.Length, Valid = 1, Template = template, FaceType = 9 };
        }

        /// <summary>
        /// Templates 1 to 4: user 7 (PIN 1001) with faces 0, 1 and 1 again, user 8 (PIN 1002) with face 0.
        /// </summary>
        private void AddFaces()
        {
            faces.Add(new List<FaceTemp> { Face(7, "1001", 0, 1), Face(7, "1001", 1, 2), Face(7, "1001", 1, 3), Face(8, "1002", 0, 4) });
        }

        private int[] Ids(string strWhere)
        {
            return faces.GetFields("TEMPLATEID", strWhere).Rows.Cast<DataRow>().Select(row => (int)row[0]).ToArray();
        }

        [Fact]
        public void AddListUpdateAndExists()
        {
            // The byte cast wraps, so the 9000 bytes repeat 0 to 255, and the template must come
            // back whole.
            byte[] large = Enumerable.Range(0, 9000).Select(i => (byte)i).ToArray();
            Assert.Equal(1, faces.Add(Face(7, "1001", 0, large)));
            faces.Add(new List<FaceTemp> { Face(8, "1002", 0, 4, 5), Face(8, "1002", 1, 6) });

            Assert.Equal(3, faces.GetMaxId());
            Assert.True(faces.Exists(3));
            Assert.False(faces.Exists(4));
            Assert.Equal(large, faces.GetModel(1).Template);
            FaceTemp second = faces.GetModel(2);
            Assert.Equal(new byte[] { 4, 5 }, second.Template);
            Assert.Equal("1002", second.Pin);
            Assert.Equal(8, second.UserId);
            Assert.Equal(9, second.FaceType);

            second.Valid = 0;
            second.Template = new byte[] { 7, 7, 7 };
            Assert.True(faces.Update(second));
            Assert.Equal(new byte[] { 7, 7, 7 }, faces.GetModel(2).Template);
            Assert.Equal(0, faces.GetModel(2).Valid);

            FaceTemp first = faces.GetModel(1);
            FaceTemp third = faces.GetModel(3);
            first.VFCOUNT = 5;
            third.VFCOUNT = 6;
            // The list Update matches rows by TemplateId, not by list order. Each row gets its own
            // count, and row 2 keeps 0.
            faces.Update(new List<FaceTemp> { third, first });
            Assert.Equal(5, faces.GetModel(1).VFCOUNT);
            Assert.Equal(6, faces.GetModel(3).VFCOUNT);
            Assert.Equal(0, faces.GetModel(2).VFCOUNT);
        }

        [Fact]
        public void UpdateSkipsUnknownTemplates()
        {
            AddFaces();
            FaceTemp unknown = Face(9, "1009", 0, 9);
            unknown.TemplateId = 99;
            // TemplateId 99 has no row, so Update returns false. In the list Update that entry is
            // skipped, the known entry is still written, and no row is added.
            Assert.False(faces.Update(unknown));

            FaceTemp fourth = faces.GetModel(4);
            fourth.Reserve = 3;
            faces.Update(new List<FaceTemp> { unknown, fourth });
            Assert.Equal(3, faces.GetModel(4).Reserve);
            Assert.Equal(4, faces.GetList("").Tables[0].Rows.Count);
        }

        [Fact]
        public void GetModelListFieldsAndDictionaries()
        {
            AddFaces();

            Assert.Equal(new byte[] { 2 }, faces.GetModel(2).Template);
            Assert.Null(faces.GetModel(5));
            Assert.Equal(3, faces.GetList("UserNo='7'").Tables[0].Rows.Count);
            // Only template 4 belongs to PIN 1002.
            Assert.Equal(new[] { 4 }, Ids("pin=1002"));
            Assert.Equal(new[] { 1, 2, 3, 4 }, Ids(null));

            // Counts are per UserId over the rows the where clause keeps. Null keeps all rows, and
            // FaceId=1 keeps only user 7's two templates.
            Assert.Equal(new Dictionary<int, int> { { 7, 3 }, { 8, 1 } }, faces.GetUserId_FaceTempCountDic(null));
            Assert.Equal(new Dictionary<int, int> { { 7, 2 } }, faces.GetUserId_FaceTempCountDic("FaceId=1"));

            // Keys are PINs as numbers, then template id to face id. Template 3 repeats face 1 for
            // PIN 1001 and is absent, so each face id appears once per PIN, with the first
            // template id.
            Dictionary<int, Dictionary<int, int>> pins = faces.GetPIN_FaceIdDic();
            Assert.Equal(new Dictionary<int, int> { { 1, 0 }, { 2, 1 } }, pins[1001]);
            Assert.Equal(new Dictionary<int, int> { { 4, 0 } }, pins[1002]);
        }

        [Fact]
        public void DeleteByIdWherePinsAndInitTable()
        {
            AddFaces();

            Assert.True(faces.Delete(1));
            Assert.False(faces.Delete(1));
            // The text joins the delete condition after an or, so templates 2 and 3 with FaceId 1
            // go. Run again, it removes nothing and returns false.
            Assert.True(faces.DeleteList(" or FaceId=1"));
            Assert.False(faces.DeleteList(" or FaceId=1"));
            // A blank PIN list returns true yet removes nothing: template 4 remains.
            Assert.True(faces.DeleteByPinList(" "));
            Assert.Equal(new[] { 4 }, Ids(null));
            Assert.True(faces.DeleteByPinList("1001,1002"));
            Assert.Empty(Ids(null));

            AddFaces();
            // InitTable empties the table, so the max id drops to 0.
            faces.InitTable();
            Assert.Equal(0, faces.GetMaxId());
        }

        [Fact]
        public void MarkMigrated()
        {
            AddFaces();

            Assert.True(faces.Update_StateMigrationFlag(1));
            // The single form returns false for an id with no row, and the list form returns false
            // for an empty list.
            Assert.False(faces.Update_StateMigrationFlag(99));
            Assert.True(faces.UpdateList_StateMigrationFlag(new List<int> { 2, 3 }));
            Assert.False(faces.UpdateList_StateMigrationFlag(new List<int>()));
            // Template 4 was never flagged.
            Assert.Equal(new[] { 1, 2, 3 }, Ids("StateMigrationFlag=1"));
        }
    }
}
