namespace OBMEVAN.Data.Model
{
    /// <summary>
    /// A link of an access level to a door: a row of acc_levelset_door_group.
    /// </summary>
    public class AccLevelsetDoorGroup
    {
        public int id { get; set; }
        public int acclevelset_id { get; set; }
        public int accdoor_id { get; set; }
        public int accdoor_no_exp { get; set; }
        public int accdoor_device_id { get; set; }
        public int level_timeseg_id { get; set; }
    }
}
