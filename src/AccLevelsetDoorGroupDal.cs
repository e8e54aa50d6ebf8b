/*
 * Reads and writes the acc_levelset_door_group link table. Each row ties an access level
 * (acclevelset_id) to a door (accdoor_id), that door's number and device id, and a time segment.
 * Single-row writes and deletes go through DbHelperSQL, while the list overload of Add appends
 * many rows through an ADODB recordset opened with DbHelperADODB's connection string. GetModel
 * passes a row to DataConvert. GetLevelsetMachineIdDic groups the table into a map from each level
 * id to the distinct device ids it reaches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using OBMEVAN.Data.IDAL;
using OBMEVAN.Data.DBUtility;
using ADODB;
namespace OBMEVAN.Data.SqlDbDAL
{
	/// <summary>
	/// 数据访问类:AccLevelsetDoorGroup
	/// </summary>
	public class AccLevelsetDoorGroupDal:IAccLevelsetDoorGroup
	{
		/// <summary>
		/// Holds no state; all work goes through static helpers.
		/// </summary>
		public AccLevelsetDoorGroupDal()
		{}
		#region  BasicMethod
        /// <summary>
        /// 得到最大ID

        /// </summary>
        public int GetMaxId()
        {
            // Delegates to DbHelperSQL.GetMaxID over the id column of this table.
            return DbHelperSQL.GetMaxID("id", "acc_levelset_door_group");
        }
		/// <summary>
		/// 是否存在该记录
		/// </summary>
		public bool Exists(int id)
		{
			// Counts rows with this primary id; DbHelperSQL.Exists turns the count into the
			// boolean.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select count(1) from acc_levelset_door_group");
			strSql.Append(" where id=@p_id");
			SqlParameter[] parameters = {
					new SqlParameter("@p_id", SqlDbType.Int,4)			};
			parameters[0].Value = id;

			return DbHelperSQL.Exists(strSql.ToString(),parameters);
		}


		/// <summary>
		/// 增加一条数据
		/// </summary>
		public int Add(OBMEVAN.Data.Model.AccLevelsetDoorGroup model)
		{
			// Parameter names here have no p_ prefix; the names in the SQL text and in the array
			// must stay identical. Returns the ExecuteSql result.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("insert into acc_levelset_door_group(");
			strSql.Append("acclevelset_id,accdoor_id,accdoor_no_exp,accdoor_device_id,level_timeseg_id)");
			strSql.Append(" values (");
			strSql.Append("@acclevelset_id,@accdoor_id,@accdoor_no_exp,@accdoor_device_id,@level_timeseg_id)");
			SqlParameter[] parameters = {
					new SqlParameter("@acclevelset_id", SqlDbType.Int,4),
					new SqlParameter("@accdoor_id", SqlDbType.Int,4),
					new SqlParameter("@accdoor_no_exp", SqlDbType.Int,4),
					new SqlParameter("@accdoor_device_id", SqlDbType.Int,4),
					new SqlParameter("@level_timeseg_id", SqlDbType.Int,4)};
			parameters[0].Value = model.acclevelset_id;
			parameters[1].Value = model.accdoor_id;
			parameters[2].Value = model.accdoor_no_exp;
			parameters[3].Value = model.accdoor_device_id;
			parameters[4].Value = model.level_timeseg_id;

			return DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
		}
        /// <summary>
        /// 批量增加数据 使用ADO.Recordset
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public int Add(List<OBMEVAN.Data.Model.AccLevelsetDoorGroup> list)
        {
            // A null or empty list returns 0 without opening a connection.
            if (list != null && list.Count > 0)
            {
                ADODB.Connection conn = new ADODB.ConnectionClass();
                ADODB.Recordset rs = new ADODB.RecordsetClass();
                int iNumber = 0;

                try
                {
                    // Opens the table itself (adCmdTable) with a keyset cursor and optimistic
                    // locking, so rows are appended through the recordset instead of one INSERT
                    // statement per row.
                    conn.Open(DbHelperADODB.ConnectionString, "", "", 0);
                    rs.Open("acc_levelset_door_group", conn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic, (int)ADODB.CommandTypeEnum.adCmdTable);

                    // Missing.Value stands in for the omitted optional COM arguments of AddNew and
                    // Update.
                    object missing = System.Reflection.Missing.Value;
                    foreach (OBMEVAN.Data.Model.AccLevelsetDoorGroup model in list)
                    {
                        // Each row is added, filled field by field and saved with Update before
                        // the next AddNew. id is not set, so that column is left to the table.
                        // iNumber counts saved rows and becomes the return value.
                        rs.AddNew(missing,missing);
                        rs.Fields["acclevelset_id"].Value = model.acclevelset_id;
                        rs.Fields["accdoor_id"].Value = model.accdoor_id;
                        rs.Fields["accdoor_no_exp"].Value = model.accdoor_no_exp;
                        rs.Fields["accdoor_device_id"].Value = model.accdoor_device_id;
                        rs.Fields["level_timeseg_id"].Value = model.level_timeseg_id;
                        rs.Update(missing, missing);
                        iNumber++;
                    }
                    rs.Close();
                    conn.Close();
                    return iNumber;
                }
                catch 
                {
                    // State 0 is ADO's closed state, so the connection is closed only if it was
                    // opened. The original exception is then rethrown to the caller.
                    if (conn.State != 0) conn.Close();
                    throw;
                }

            }
            else
                return 0;
        }

		/// <summary>
		/// 更新一条数据
		/// </summary>
		public bool Update(OBMEVAN.Data.Model.AccLevelsetDoorGroup model)
		{
			// Writes every column of the row matched by model.id. id=@p_id assigns the key the
			// value it already has, so the key does not change; @p_id appears twice in the text
			// but is supplied once.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("update acc_levelset_door_group set ");
			strSql.Append("id=@p_id,");
			strSql.Append("acclevelset_id=@p_acclevelset_id,");
			strSql.Append("accdoor_id=@p_accdoor_id,");
			strSql.Append("accdoor_no_exp=@accdoor_no_exp,");
			strSql.Append("accdoor_device_id=@accdoor_device_id,");
			strSql.Append("level_timeseg_id=@level_timeseg_id ");
			strSql.Append(" where id=@p_id");
			SqlParameter[] parameters = {
					new SqlParameter("@p_id", SqlDbType.Int,4),
					new SqlParameter("@p_acclevelset_id", SqlDbType.Int,4),
					new SqlParameter("@p_accdoor_id", SqlDbType.Int,4),
					new SqlParameter("@accdoor_no_exp", SqlDbType.Int,4),
					new SqlParameter("@accdoor_device_id", SqlDbType.Int,4),
					new SqlParameter("@level_timeseg_id", SqlDbType.Int,4)};
			parameters[0].Value = model.id;
			parameters[1].Value = model.acclevelset_id;
			parameters[2].Value = model.accdoor_id;
			parameters[3].Value = model.accdoor_no_exp;
			parameters[4].Value = model.accdoor_device_id;
			parameters[5].Value = model.level_timeseg_id;

			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
			// True only when a row matched model.id.
			if (rows > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// 删除一条数据
		/// </summary>
		public bool Delete(int id)
		{
			
			// Deletes by primary id; false means no such row existed.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("delete from acc_levelset_door_group ");
			strSql.Append(" where id=@p_id");
			SqlParameter[] parameters = {
					new SqlParameter("@p_id", SqlDbType.Int,4)			};
			parameters[0].Value = id;

			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
			if (rows > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
        /// <summary>
        /// 根据门禁权限组ID删除门组关联表
        /// </summary>
        public bool DeleteByAcclevelsetID(int id)
        {
            // Removes every link of one level. A level with no links returns false, so false does
            // not by itself mean an error.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from acc_levelset_door_group ");
            strSql.Append(" where acclevelset_id=@p_id");
            SqlParameter[] parameters = {
					new SqlParameter("@p_id", SqlDbType.Int,4)			};
            parameters[0].Value = id;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 根据门ID删除门组关联表
        /// </summary>
        public bool DeleteByDoorID(int id)
        {
            // Same pattern keyed on the door: removes that door from every level and returns false
            // when it had no links.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from acc_levelset_door_group ");
            strSql.Append(" where accdoor_id=@p_id");
            SqlParameter[] parameters = {
					new SqlParameter("@p_id", SqlDbType.Int,4)			};
            parameters[0].Value = id;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            if (rows > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
		/// <summary>
		/// 批量删除数据

		/// </summary>
		public bool DeleteList(string idlist )
		{
			// ToIdList turns '2, 5' into '2,5' and throws FormatException on any non-integer part
			// before the delete runs.
			idlist = ToIdList(idlist);
			StringBuilder strSql=new StringBuilder();
			strSql.Append("delete from acc_levelset_door_group ");
			strSql.Append(" where id in ("+idlist + ")  ");
			int rows=DbHelperSQL.ExecuteSql(strSql.ToString());
			if (rows > 0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

        /// <summary>
        /// Parses each comma-separated part as int and rejoins them with commas; an empty input
        /// yields one empty part, which int.Parse rejects.
        /// </summary>
        private static string ToIdList(string idlist)
        {
            List<string> ids = new List<string>();
            foreach (string part in idlist.Split(','))
            {
                ids.Add(int.Parse(part.Trim()).ToString());
            }
            return string.Join(",", ids.ToArray());
        }


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public OBMEVAN.Data.Model.AccLevelsetDoorGroup DataConvert(DataRow dr)
        {
            // Copies each column only when present and non-empty, so NULL columns keep the model's
            // defaults; every column is parsed as int. Unlike AccLevelsetDal.DataConvert, it runs
            // no further query.
            OBMEVAN.Data.Model.AccLevelsetDoorGroup model=new OBMEVAN.Data.Model.AccLevelsetDoorGroup();
            if(dr["id"]!=null && dr["id"].ToString()!="")
            {
                model.id=int.Parse(dr["id"].ToString());
            }
            if(dr["acclevelset_id"]!=null && dr["acclevelset_id"].ToString()!="")
            {
                model.acclevelset_id=int.Parse(dr["acclevelset_id"].ToString());
            }
            if(dr["accdoor_id"]!=null && dr["accdoor_id"].ToString()!="")
            {
                model.accdoor_id=int.Parse(dr["accdoor_id"].ToString());
            }
            if (dr["accdoor_no_exp"] != null && dr["accdoor_no_exp"].ToString() != "")
            {
                model.accdoor_no_exp = int.Parse(dr["accdoor_no_exp"].ToString());
            }
            if (dr["accdoor_device_id"] != null && dr["accdoor_device_id"].ToString() != "")
            {
                model.accdoor_device_id = int.Parse(dr["accdoor_device_id"].ToString());
            }
            if (dr["level_timeseg_id"] != null && dr["level_timeseg_id"].ToString() != "")
            {
                model.level_timeseg_id = int.Parse(dr["level_timeseg_id"].ToString());
            }

            return model;
        }
		/// <summary>
		/// 得到一个对象实体
		/// </summary>
		public OBMEVAN.Data.Model.AccLevelsetDoorGroup GetModel(int id)
		{
			
			// Returns the first matching row converted through DataConvert, or null when there is
			// none.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select  ");
			strSql.Append(" id,acclevelset_id,accdoor_id,accdoor_no_exp,accdoor_device_id,level_timeseg_id ");
			strSql.Append(" from acc_levelset_door_group ");
			strSql.Append(" where id="+id.ToString());

			DataSet ds = DbHelperSQL.Query(strSql.ToString());
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return DataConvert(ds.Tables[0].Rows[0]);
            }
			return null;
		}

		/// <summary>
		/// 获得数据列表
		/// </summary>
		public DataSet GetList(string strWhere)
		{
			// strWhere is appended after WHERE as-is; a blank string returns the whole table, and
			// null throws on Trim.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select id,acclevelset_id,accdoor_id,accdoor_no_exp,accdoor_device_id,level_timeseg_id ");
			strSql.Append(" FROM acc_levelset_door_group ");
			if(strWhere.Trim()!="")
			{
				strSql.Append(" where "+strWhere);
			}
			return DbHelperSQL.Query(strSql.ToString());
		}
        /// <summary>
        /// 获取权限组的ID与设备ID字典集合
        /// key:门禁权限组ID
        /// value:key=门禁权限组ID时的设备ID列表
        /// </summary>
        public Dictionary<int, List<int>> GetLevelsetMachineIdDic()
        {
            // Builds a map from level id to distinct device ids. Example: grouped rows (1,10),
            // (1,11) and (2,10) give {1: [10, 11], 2: [10]}. Levels with no qualifying links are
            // absent from the map rather than mapped to empty lists.
            Dictionary<int, List<int>> dicFlag = new Dictionary<int, List<int>>();

            StringBuilder strSql = new StringBuilder();
            // Reads only links whose level still exists in acc_levelset and whose device id
            // appears in acc_door. GROUP BY collapses several doors on one device into a single
            // row per level and device pair.
            strSql.Append("Select acclevelset_id,accdoor_device_id from acc_levelset_door_group ");
            strSql.Append("Where acclevelset_id in(Select id from acc_levelset) ");
            strSql.Append("And accdoor_device_id in(Select device_id from acc_door) ");   
            strSql.Append("Group by  acclevelset_id,accdoor_device_id ");

            DataTable dt = OBMEVAN.Data.DBUtility.DbHelperSQL.Query(strSql.ToString()).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                int iAccLevelSetID;
                // Rows whose values do not parse as int, such as NULLs that print as empty
                // strings, are skipped rather than throwing.
                if (!int.TryParse(dr["acclevelset_id"].ToString(), out iAccLevelSetID))
                {
                    continue;
                }
                int iMachineID;
                if (!int.TryParse(dr["accdoor_device_id"].ToString(), out iMachineID))
                {
                    continue;
                }
                if (dicFlag.ContainsKey(iAccLevelSetID))
                {
                    // The Contains check keeps each device once per level even if a pair arrived
                    // twice.
                    if (!dicFlag[iAccLevelSetID].Contains(iMachineID))
                    {
                        dicFlag[iAccLevelSetID].Add(iMachineID);
                    }
                }
                else
                {
                    dicFlag.Add(iAccLevelSetID, new List<int>());
                    dicFlag[iAccLevelSetID].Add(iMachineID);
                }
            }

            return dicFlag;
        }
        /// <summary>
        /// 初始化数据表
        /// </summary>
        public void InitTable()
        {
            // Removes every link row with TRUNCATE; acc_levelset itself is left as it is.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("truncate table acc_levelset_door_group");
            OBMEVAN.Data.DBUtility.DbHelperSQL.ExecuteSql(strSql.ToString());
        }

		#endregion  BasicMethod
	}
}
