/*
 * Tests the access-level data service against the reset test database. It covers adding, updating
 * and finding levels by id or name, reading a level with its door list and time segment name, and
 * deleting levels with their links. Link rows go straight into acc_levelset_door_group and
 * acc_levelset_emp through Host. Links sums both tables for one level, so a test can see whether a
 * delete cleared them.
 */
using System;
using System.Data;
using OBMEVAN.Data.IDAL;
using OBMEVAN.Data.Model;
using Xunit;

namespace OBMEVAN.Data.SqlDbDAL.Tests
{
    public class AccLevelsetTests
    {
        private readonly IAccLevelset levels = Host.Service<IAccLevelset>();

        public AccLevelsetTests()
        {
            Host.Reset();
        }

        /// <summary>
        /// Levels 1 to 4 on time segments 1, 1, 2 and 3, each with a door link and a person link.
        /// </summary>
        private void AddLinkedLevels()
        {
            // Level 4 alone uses segment 3, so DeleteByTimeID(3) can remove one level while the
            // others show what the earlier deletes did.
            int[] timesegs = { 1, 1, 2, 3 };
            for (int i = 0; i < timesegs.Length; i++)
            {
                levels.Add(new AccLevelset { level_name = "Level " + (i + 1), level_timeseg_id = timesegs[i] });
                Host.Insert("acc_levelset_door_group", "acclevelset_id, accdoor_id", i + 1, 1);
                Host.Insert("acc_levelset_emp", "acclevelset_id", i + 1);
            }
        }

        private int Links(int levelId)
        {
            return Host.Count("acc_levelset_door_group", "acclevelset_id", levelId) + Host.Count("acc_levelset_emp", "acclevelset_id", levelId);
        }

        [Fact]
        public void AddUpdateAndExists()
        {
            DateTime created = new DateTime(2026, 12, 1, 8, 30, 15);
            // Add returns 1 for each level written, not the new id.
            Assert.Equal(1, levels.Add(new AccLevelset { level_name = "Lab", level_timeseg_id = 1, create_operator = "admin", create_time = created }));
            Assert.Equal(1, levels.Add(new AccLevelset { level_name = "Office", status = 1 }));

            Assert.Equal(2, levels.GetMaxId());
            Assert.True(levels.Exists(2));
            Assert.False(levels.Exists(3));
            Assert.True(levels.Exists("Lab"));
            Assert.False(levels.Exists("Hall"));
            // Exists with an id and a name is true when a level other than that id has the name.
            // Level 2 is not Lab, so the result is true; level 1 is Lab itself, so the result is
            // false.
            Assert.True(levels.Exists(2, "Lab"));
            Assert.False(levels.Exists(1, "Lab"));

            AccLevelset lab = levels.GetModel(1);
            Assert.Equal(created, lab.create_time);
            // delete_time stays null when Add was given none.
            Assert.Null(lab.delete_time);
            lab.level_name = "Hall";
            lab.delete_time = created.AddDays(1);
            Assert.True(levels.Update(lab));
            Assert.Equal("Hall", levels.GetModel(1).level_name);
            Assert.Equal(created.AddDays(1), levels.GetModel(1).delete_time);
            // Id 99 has no row, so Update returns false.
            Assert.False(levels.Update(new AccLevelset { id = 99, level_name = "Nowhere" }));
        }

        [Fact]
        public void GetModelListAndSearch()
        {
            Host.Insert("acc_timeseg", "timeseg_name", "Office hours");
            Host.Insert("acc_door", "door_no, device_id", 1, 5);
            Host.Insert("acc_door", "door_no, device_id", 2, 5);
            levels.Add(new AccLevelset { level_name = "Lab", level_timeseg_id = 1 });
            // Time segment 9 has no acc_timeseg row, so the list shows DBNull in timeseg_name for
            // this level.
            levels.Add(new AccLevelset { level_name = "Night", level_timeseg_id = 9 });
            Host.Insert("acc_levelset_door_group", "acclevelset_id, accdoor_id, accdoor_no_exp", 1, 1, 1);
            Host.Insert("acc_levelset_door_group", "acclevelset_id, accdoor_id, accdoor_no_exp", 1, 2, 2);
            // Door 2 is linked twice, yet the level's device_door_exp lists it once.
            Host.Insert("acc_levelset_door_group", "acclevelset_id, accdoor_id, accdoor_no_exp", 1, 2, 2);

            AccLevelset lab = levels.GetModel(1);
            Assert.Equal("Lab", lab.level_name);
            // Each entry is the door's device id, an underscore and its number, so door 1 on
            // device 5 gives 5_1. A level with no door links gets an empty list.
            Assert.Equal(new[] { "5_1", "5_2" }, lab.device_door_exp);
            Assert.Empty(levels.GetModel(2).device_door_exp);
            Assert.Null(levels.GetModel(3));

            DataTable all = levels.GetList("").Tables[0];
            Assert.Equal(2, all.Rows.Count);
            Assert.Equal("Office hours", all.Rows[0]["timeseg_name"]);
            Assert.Equal(DBNull.Value, all.Rows[1]["timeseg_name"]);
            Assert.Equal(1, levels.GetList("level_timeseg_id=9").Tables[0].Rows.Count);

            // Search returns the id of the level with exactly that name, or -1 when no level has
            // it.
            Assert.Equal(2, levels.Search("Night"));
            Assert.Equal(-1, levels.Search("Hall"));
        }

        [Fact]
        public void SearchKeepsQuotesInTheName()
        {
            levels.Add(new AccLevelset { level_name = "Lab" });
            levels.Add(new AccLevelset { level_name = "Lab's" });
            // The quote stays part of the name, so Lab's is found as level 2. A name that reads
            // like an extra condition matches nothing.
            Assert.Equal(2, levels.Search("Lab's"));
            Assert.Equal(-1, levels.Search("Lab' or '1'='1"));
        }

        [Fact]
        public void DeleteTakesTheLinksAlong()
        {
            AddLinkedLevels();

            Assert.True(levels.Delete(1));
            Assert.Equal(0, Links(1));
            // DeleteList accepts ids with spaces around them.
            Assert.True(levels.DeleteList(" 2, 3"));
            Assert.Equal(0, Links(2) + Links(3));
            // Level 4 still has its door link and its person link.
            Assert.Equal(2, Links(4));
            Assert.True(levels.DeleteByTimeID(3));
            Assert.Equal(0, Links(4));
            Assert.Equal(0, levels.GetList("").Tables[0].Rows.Count);
            // No level uses segment 3 any more, so a second call returns false.
            Assert.False(levels.DeleteByTimeID(3));

            levels.Add(new AccLevelset { level_name = "Lab" });
            // InitTable empties the table and restarts the ids, so the next Add gets id 1 again.
            levels.InitTable();
            Assert.Equal(0, levels.GetMaxId());
            levels.Add(new AccLevelset { level_name = "Lab" });
            Assert.Equal(1, levels.GetMaxId());
        }

        [Fact]
        public void DeleteLeavesTheLinksWhenNoLevelWent()
        {
            AddLinkedLevels();
            Host.Insert("acc_levelset_door_group", "acclevelset_id, accdoor_id", 7, 1);

            // Level 7 has no row, so both deletes return false and its door link stays. Links are
            // removed only along with a level.
            Assert.False(levels.Delete(7));
            Assert.False(levels.DeleteList("7,8"));
            Assert.Equal(1, Links(7));
            // A trailing comma makes the id list fail to parse with FormatException, and nothing
            // is removed: level 1 and its two links remain.
            Assert.Throws<FormatException>(() => levels.DeleteList("1,2,"));
            Assert.True(levels.Exists(1));
            Assert.Equal(2, Links(1));
        }
    }
}
