/*
 * Tests the door-group data service, which stores links from access levels to doors along with
 * each door's device and time segment. Host.Reset runs before every test, so ids start at 1 and
 * each test sees only the rows it adds. Each test writes rows through the service, then reads them
 * back by id, by raw where clause or by level, and checks counts and field values.
 */
using System;
using System.Collections.Generic;
using OBMEVAN.Data.IDAL;
using OBMEVAN.Data.Model;
using Xunit;

namespace OBMEVAN.Data.SqlDbDAL.Tests
{
    public class AccLevelsetDoorGroupTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test method, so the constructor's reset runs before
        /// every test.
        /// </summary>
        private readonly IAccLevelsetDoorGroup groups = Host.Service<IAccLevelsetDoorGroup>();

        public AccLevelsetDoorGroupTests()
        {
            Host.Reset();
        }

        /// <summary>
        /// accdoor_no_exp copies the door id and the time segment is always 1, so tests only vary
        /// level, door and device.
        /// </summary>
        private static AccLevelsetDoorGroup Link(int levelId, int doorId, int deviceId)
        {
            return new AccLevelsetDoorGroup { acclevelset_id = levelId, accdoor_id = doorId, accdoor_no_exp = doorId, accdoor_device_id = deviceId, level_timeseg_id = 1 };
        }

        [Fact]
        public void AddListUpdateAndExists()
        {
            Assert.Equal(1, groups.Add(Link(1, 1, 5)));
            // The list Add returns the number of rows written: three here, and zero for an empty
            // list.
            Assert.Equal(3, groups.Add(new List<AccLevelsetDoorGroup> { Link(1, 2, 5), Link(2, 3, 6), Link(2, 4, 6) }));
            Assert.Equal(0, groups.Add(new List<AccLevelsetDoorGroup>()));
            // With this connection string the list Add throws, which shows that it follows the
            // application's current connection string. The finally block restores it so the later
            // steps and tests reach the test database again.
            Host.Application.ConnectionString = "Data Source=127.0.0.1,1;User ID=sa;Password=standin;Connect Timeout=1";
            try { Assert.ThrowsAny<Exception>(() => groups.Add(new List<AccLevelsetDoorGroup> { Link(1, 1, 5) })); }
            finally { Host.Application.ConnectionString = Host.ConnectionString; }

            // Four rows were written before the failing call, so the max id is 4 and id 5 does not
            // exist.
            Assert.Equal(4, groups.GetMaxId());
            Assert.True(groups.Exists(4));
            Assert.False(groups.Exists(5));
            Assert.Equal(6, groups.GetModel(4).accdoor_device_id);

            AccLevelsetDoorGroup link = groups.GetModel(2);
            link.accdoor_id = 9;
            link.accdoor_no_exp = 3;
            Assert.True(groups.Update(link));
            Assert.Equal(9, groups.GetModel(2).accdoor_id);
            Assert.Equal(3, groups.GetModel(2).accdoor_no_exp);
            // A link built by Link carries no id from the table, so Update matches no row and
            // returns false.
            Assert.False(groups.Update(Link(1, 1, 5)));
        }

        [Fact]
        public void GetModelListAndMachinesOfLevels()
        {
            Host.Service<IAccLevelset>().Add(new AccLevelset { level_name = "Lab" });
            Host.Service<IAccLevelset>().Add(new AccLevelset { level_name = "Office" });
            Host.Insert("acc_door", "door_no, device_id", 1, 5);
            Host.Insert("acc_door", "door_no, device_id", 1, 6);
            groups.Add(new List<AccLevelsetDoorGroup> { Link(1, 1, 5), Link(1, 3, 5), Link(1, 2, 6), Link(2, 2, 6), Link(3, 1, 5), Link(2, 4, 7) });

            // Row 2 is the second link in the list, level 1 to door 3.
            Assert.Equal(3, groups.GetModel(2).accdoor_id);
            Assert.Null(groups.GetModel(7));
            Assert.Equal(3, groups.GetList("acclevelset_id=1").Tables[0].Rows.Count);
            // An empty where clause returns every row.
            Assert.Equal(6, groups.GetList("").Tables[0].Rows.Count);

            // Only levels in acc_levelset and doors in acc_door count. Level 3 and level 2's link
            // to the missing door 4 on device 7 drop out. Level 1's two device-5 links give one
            // entry, so level 1 maps to 5 and 6, and level 2 maps to 6.
            Dictionary<int, List<int>> machines = groups.GetLevelsetMachineIdDic();
            Assert.Equal(new[] { 1, 2 }, machines.Keys);
            Assert.Equal(new[] { 5, 6 }, machines[1]);
            Assert.Equal(new[] { 6 }, machines[2]);
        }

        [Fact]
        public void DeleteByIdLevelDoorAndList()
        {
            groups.Add(new List<AccLevelsetDoorGroup> { Link(1, 1, 5), Link(1, 2, 5), Link(2, 1, 5), Link(2, 3, 5), Link(3, 4, 5), Link(3, 5, 5) });

            Assert.True(groups.Delete(1));
            Assert.False(groups.Delete(1));
            Assert.True(groups.DeleteByAcclevelsetID(2));
            Assert.Equal(0, Host.Count("acc_levelset_door_group", "acclevelset_id", 2));
            Assert.True(groups.DeleteByDoorID(2));
            Assert.False(groups.DeleteByDoorID(2));
            Assert.True(groups.DeleteList("5, 6"));
            Assert.Equal(0, groups.GetList("").Tables[0].Rows.Count);

            groups.Add(Link(1, 1, 5));
            groups.InitTable();
            Assert.Equal(0, groups.GetMaxId());
        }
    }
}
