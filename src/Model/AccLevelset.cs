using System;
using System.Collections.Generic;

namespace OBMEVAN.Data.Model
{
    /// <summary>
    /// An access level: a row of acc_levelset, with the device_door list of its doors.
    /// </summary>
    public class AccLevelset
    {
        public int id { get; set; }
        public string change_operator { get; set; }
        public DateTime? change_time { get; set; }
        public string create_operator { get; set; }
        public DateTime? create_time { get; set; }
        public string delete_operator { get; set; }
        public DateTime? delete_time { get; set; }
        public int status { get; set; }
        public string level_name { get; set; }
        public int level_timeseg_id { get; set; }
        public List<string> device_door_exp { get; set; }
    }
}
