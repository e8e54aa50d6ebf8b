/*
 * Reads and writes access level rows in acc_levelset through the static DbHelperSQL helper,
 * implementing IAccLevelset. The lookups (Exists, Search) and the writes (Add, Update) each build
 * and run one SQL statement. The delete methods also clear the two link tables,
 * acc_levelset_door_group and acc_levelset_emp, which point to a level through acclevelset_id.
 * GetModel loads one row and passes it to DataConvert. DataConvert copies the columns into an
 * AccLevelset and then runs a second query to collect that level's device and door pairs. GetList
 * returns a joined view that adds the time segment name, and callers supply their own filter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using OBMEVAN.Data.IDAL;
using OBMEVAN.Data.DBUtility;
using OBMEVAN.Data.Model;

namespace OBMEVAN.Data.SqlDbDAL
{
	/// <summary>
	/// 数据访问类:AccLevelset
	/// </summary>
	public class AccLevelsetDal:IAccLevelset
	{
		/// <summary>
		/// Holds no state; every method goes through the static DbHelperSQL, so one instance can
		/// serve any number of calls.
		/// </summary>
		public AccLevelsetDal()
		{}
		#region  BasicMethod
        /// <summary>
        /// 得到最大ID

        /// </summary>
        public int GetMaxId()
        {
            // Delegates to DbHelperSQL.GetMaxID over the id column of acc_levelset; what comes
            // back for an empty table is decided there.
            return DbHelperSQL.GetMaxID("id", "acc_levelset");
        }
		/// <summary>
		/// 是否存在该记录

		/// </summary>
		public bool Exists(int id)
		{
			// Counts rows with this id through a typed Int parameter, and DbHelperSQL.Exists turns
			// the count into the boolean.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select count(1) from acc_levelset");
			strSql.Append(" where id=@p_id");
			SqlParameter[] parameters = {
					new SqlParameter("@p_id", SqlDbType.Int,4)			};
			parameters[0].Value = id;

			return DbHelperSQL.Exists(strSql.ToString(),parameters);
		}

        /// <summary>
        /// Returns the id of the level whose level_name equals strdata, or -1 when the query yields
        /// no value or a NULL. A blank strdata drops the WHERE clause, so the first id of the
        /// unfiltered query comes back instead. A null strdata throws on Trim.
        /// </summary>
        public int Search(string strdata)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select id ");
            strSql.Append(" FROM acc_levelset ");
            if (strdata.Trim() != "")
            {
                // The name is inlined as a literal with each single quote doubled, so a'b becomes
                // 'a''b' and the quote stays inside the literal.
                strSql.Append(" where level_name='" + strdata.Replace("'", "''") +"'");
            }
            object obj = DbHelperSQL.GetSingle(strSql.ToString());
            if (object.Equals(obj, null) || object.Equals(obj, DBNull.Value))
            {
               return -1;
            }
            else
            {
                // The scalar is parsed from its text form, so a non-numeric id would throw
                // FormatException.
                return int.Parse(obj.ToString());
            }       
        }
        /// <summary>
        /// 判断重复值
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Exists(string name)
        {
            // Used as a duplicate check before insert: true when any row already carries this
            // level_name.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from acc_levelset");
            strSql.Append(" where level_name=@p_level_name");
            SqlParameter[] parameters = {
					new SqlParameter("@p_level_name", SqlDbType.NVarChar)};
            parameters[0].Value = name;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }
        /// <summary>
        /// 判断重复值
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool Exists(int id, string name)
        {
            // Duplicate check for an edit that skips the record itself (id<>@p_id). Example with
            // rows 3 'Main' and 5 'Lobby': renaming 3 to 'Lobby' finds row 5 and returns true,
            // while keeping 3 as 'Main' returns false.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from acc_levelset");
            strSql.Append(" where id<>@p_id and level_name=@p_level_name");
            SqlParameter[] parameters = {
					new SqlParameter("@p_id", SqlDbType.Int),
					new SqlParameter("@p_level_name", SqlDbType.NVarChar)};
            parameters[0].Value = id;
            parameters[1].Value = name;

            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }
		/// <summary>
		/// 增加一条数据

		/// </summary>
		public int Add(AccLevelset model)
		{
			// Inserts every column except id, leaving that column to the database. The returned
			// int is whatever DbHelperSQL.ExecuteSql gives, the same value Update and Delete
			// compare against zero as an affected-row count.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("insert into acc_levelset(");
			strSql.Append("change_operator,change_time,create_operator,create_time,delete_operator,delete_time,status,level_name,level_timeseg_id)");
			strSql.Append(" values (");
			strSql.Append("@p_change_operator,@p_change_time,@p_create_operator,@p_create_time,@p_delete_operator,@p_delete_time,@p_status,@p_level_name,@p_level_timeseg_id)");
			SqlParameter[] parameters = {
					new SqlParameter("@p_change_operator", SqlDbType.NVarChar,50),
					new SqlParameter("@p_change_time", SqlDbType.DateTime),
					new SqlParameter("@p_create_operator", SqlDbType.NVarChar,50),
					new SqlParameter("@p_create_time", SqlDbType.DateTime),
					new SqlParameter("@p_delete_operator", SqlDbType.NVarChar,50),
					new SqlParameter("@p_delete_time", SqlDbType.DateTime),
					new SqlParameter("@p_status", SqlDbType.Int,4),
					new SqlParameter("@p_level_name", SqlDbType.NVarChar,50),
					new SqlParameter("@p_level_timeseg_id", SqlDbType.Int,4)};
			// Values are assigned by position, so these indexes must match the order of the
			// parameter array above.
			parameters[0].Value = model.change_operator;
			parameters[1].Value = model.change_time;
			parameters[2].Value = model.create_operator;
			parameters[3].Value = model.create_time;
			parameters[4].Value = model.delete_operator;
			parameters[5].Value = model.delete_time;
			parameters[6].Value = model.status;
			parameters[7].Value = model.level_name;
			parameters[8].Value = model.level_timeseg_id;

            return DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
		}
		/// <summary>
		/// 更新一条数据

		/// </summary>
		public bool Update(AccLevelset model)
		{
			// Overwrites every column, including the create and delete fields, so the caller must
			// pass a fully populated model; fields left at their defaults are written as such.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("update acc_levelset set ");
			strSql.Append("change_operator=@p_change_operator,");
			strSql.Append("change_time=@p_change_time,");
			strSql.Append("create_operator=@p_create_operator,");
			strSql.Append("create_time=@p_create_time,");
			strSql.Append("delete_operator=@p_delete_operator,");
			strSql.Append("delete_time=@p_delete_time,");
			strSql.Append("status=@p_status,");
			strSql.Append("level_name=@p_level_name,");
			strSql.Append("level_timeseg_id=@p_level_timeseg_id");
			strSql.Append(" where id=@p_id");
			SqlParameter[] parameters = {
					new SqlParameter("@p_change_operator", SqlDbType.NVarChar,50),
					new SqlParameter("@p_change_time", SqlDbType.DateTime),
					new SqlParameter("@p_create_operator", SqlDbType.NVarChar,50),
					new SqlParameter("@p_create_time", SqlDbType.DateTime),
					new SqlParameter("@p_delete_operator", SqlDbType.NVarChar,50),
					new SqlParameter("@p_delete_time", SqlDbType.DateTime),
					new SqlParameter("@p_status", SqlDbType.Int,4),
					new SqlParameter("@p_level_name", SqlDbType.NVarChar,50),
					new SqlParameter("@p_level_timeseg_id", SqlDbType.Int,4),
					new SqlParameter("@p_id", SqlDbType.Int,4)};
			parameters[0].Value = model.change_operator;
			parameters[1].Value = model.change_time;
			parameters[2].Value = model.create_operator;
			parameters[3].Value = model.create_time;
			parameters[4].Value = model.delete_operator;
			parameters[5].Value = model.delete_time;
			parameters[6].Value = model.status;
			parameters[7].Value = model.level_name;
			parameters[8].Value = model.level_timeseg_id;
			parameters[9].Value = model.id;

			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
			// True only when at least one row matched model.id.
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
			
			// Deletes the level first and clears its door group and employee links only when a
			// level row was actually removed. For an id that does not exist, the link tables stay
			// untouched and the method returns false.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("delete from acc_levelset ");
			strSql.Append(" where id=@p_id");
			SqlParameter[] parameters = {
					new SqlParameter("@p_id", SqlDbType.Int,4)			};
			parameters[0].Value = id;

			int rows=DbHelperSQL.ExecuteSql(strSql.ToString(),parameters);
            if (rows > 0)
            {				
                //删除子表中相应数据
                DbHelperSQL.ExecuteSql("delete from acc_levelset_door_group where acclevelset_id =" + id.ToString() + " ");//删除对门组关联表信息
                DbHelperSQL.ExecuteSql("delete from acc_levelset_emp where acclevelset_id =" + id.ToString()+ " "); //删除人员权限关联表信息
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
			// Normalises the list through ToIdList before it goes into the IN clause, e.g. ' 4,
			// 09' becomes '4,9'. Any part that is not an integer throws FormatException before any
			// delete runs.
			idlist = ToIdList(idlist);
			StringBuilder strSql=new StringBuilder();
			strSql.Append("delete from acc_levelset ");
			strSql.Append(" where id in ("+idlist + ")  ");
			int rows=DbHelperSQL.ExecuteSql(strSql.ToString());
            if (rows > 0)
            {
                // Link rows are cleared only when the main delete removed something. They are
                // cleared for every id in the list: with '4,9' where only level 4 existed, links
                // for both 4 and 9 go.
                DbHelperSQL.ExecuteSql("delete from acc_levelset_door_group where acclevelset_id in ("+idlist+")  "); //删除对门组关联表信息
                DbHelperSQL.ExecuteSql("delete from acc_levelset_emp where acclevelset_id in (" + idlist + ")  "); //删除人员权限关联表信息
				return true;
			}
			else
			{
				return false;
			}
		}
        /// <summary>
        /// Splits on commas, parses each trimmed part as int and joins the numbers back with
        /// commas. An empty input yields one empty part that int.Parse rejects, so an empty list
        /// throws instead of producing an empty IN clause.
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
        /// 根据时间ID，删除数据
        /// </summary>
        public bool DeleteByTimeID(int id)
        {
            // Deletes every level bound to the given time segment id.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from acc_levelset ");
            strSql.Append(" where level_timeseg_id=@p_id");
            SqlParameter[] parameters = {
					new SqlParameter("@p_id", SqlDbType.Int,4)			};
            parameters[0].Value = id;

            // The link rows go first because their subqueries find level ids through acc_levelset.
            // After the levels are deleted, the subqueries would match nothing and the links would
            // remain.
            DbHelperSQL.ExecuteSql("delete from acc_levelset_door_group where acclevelset_id in(select id from acc_levelset where level_timeseg_id=" + id.ToString() + " )"); //删除对门组关联表信息
            DbHelperSQL.ExecuteSql("delete from acc_levelset_emp where acclevelset_id in(select id from acc_levelset where level_timeseg_id=" + id.ToString() + " )"); //删除人员权限关联表信息

            // The result reflects only the level rows removed, not the link rows.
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
        /// 得到一个对象实体

        /// </summary>
        public AccLevelset DataConvert(DataRow dr)
        {
            // Copies each column only when it is non-null and its text is not empty. DBNull prints
            // as an empty string, so NULL columns leave the model's default in place. Numbers and
            // dates are parsed back from their text form.
            AccLevelset model=new AccLevelset();
            if(dr["id"]!=null && dr["id"].ToString()!="")
            {
                model.id=int.Parse(dr["id"].ToString());
            }
            if(dr["change_operator"]!=null && dr["change_operator"].ToString()!="")
            {
                model.change_operator=dr["change_operator"].ToString();
            }
            if(dr["change_time"]!=null && dr["change_time"].ToString()!="")
            {
                model.change_time=DateTime.Parse(dr["change_time"].ToString());
            }
            if(dr["create_operator"]!=null && dr["create_operator"].ToString()!="")
            {
                model.create_operator=dr["create_operator"].ToString();
            }
            if(dr["create_time"]!=null && dr["create_time"].ToString()!="")
            {
                model.create_time=DateTime.Parse(dr["create_time"].ToString());
            }
            if(dr["delete_operator"]!=null && dr["delete_operator"].ToString()!="")
            {
                model.delete_operator=dr["delete_operator"].ToString();
            }
            if(dr["delete_time"]!=null && dr["delete_time"].ToString()!="")
            {
                model.delete_time=DateTime.Parse(dr["delete_time"].ToString());
            }
            if(dr["status"]!=null && dr["status"].ToString()!="")
            {
                model.status=int.Parse(dr["status"].ToString());
            }
            if(dr["level_name"]!=null && dr["level_name"].ToString()!="")
            {
                model.level_name=dr["level_name"].ToString();
            }
            if(dr["level_timeseg_id"]!=null && dr["level_timeseg_id"].ToString()!="")
            {
                model.level_timeseg_id=int.Parse(dr["level_timeseg_id"].ToString());
            }

            //门组关联表，门设备面板，一对多关系
            string sql = "SELECT "+
                            " door.id,door.door_no,door.device_id,"+
                            " levelset.id,"+
                            " door_group.acclevelset_id, door_group.accdoor_id,door_group.accdoor_no_exp "+
                            "FROM   acc_door As door, "+
                            "acc_levelset As levelset, "+
                            "acc_levelset_door_group AS door_group "+
                            "WHERE   "+
                            "door.id = door_group.accdoor_id and levelset.id  = " + model.id.ToString() + " and levelset.id = door_group.acclevelset_id" +
                            "";
            // Joins doors, levels and link rows for model.id. Each row gives a
            // 'device_id_accdoor_no_exp' key; device 7 with door number 2 gives '7_2'. Repeats are
            // skipped, so device_door_exp holds each pair once in first-seen order, and a level
            // with no links gets an empty list.
            DataSet ds = DbHelperSQL.Query(sql);
            DataTable dt = ds.Tables[0];
            List<string> lsSet = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                string str =dt.Rows[i]["device_id"].ToString()+ "_" + dt.Rows[i]["accdoor_no_exp"].ToString(); //设备+门编号
                if (!lsSet.Contains(str))
                {
                    lsSet.Add(str);
                }   
            }
            model.device_door_exp = lsSet;

            return model;
        }
		/// <summary>
		/// 得到一个对象实体

		/// </summary>
		public AccLevelset GetModel(int id)
		{
			
			// The int id is appended as text to the WHERE clause; only the first returned row is
			// converted.
			StringBuilder strSql=new StringBuilder();
			strSql.Append("select  ");
			strSql.Append(" id,change_operator,change_time,create_operator,create_time,delete_operator,delete_time,status,level_name,level_timeseg_id ");
			strSql.Append(" from acc_levelset ");
			strSql.Append(" where id="+id.ToString());
			
			DataSet ds = DbHelperSQL.Query(strSql.ToString());
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        return DataConvert(ds.Tables[0].Rows[0]);
                    }
                }
            }
			// Null means no row with this id, or no table came back.
			return null;
		}

		/// <summary>
		/// 获得数据列表

		/// </summary>
		public DataSet GetList(string strWhere)
		{
            // The inner query left-joins acc_timeseg, so levels without a matching time segment
            // still appear with a NULL timeseg_name. Wrapping it as AA lets strWhere use plain
            // column names such as level_name or timeseg_name.
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" SELECT AA.* FROM(select acc_levelset.id,acc_levelset.change_operator,acc_levelset.change_time,acc_levelset.create_operator,acc_levelset.create_time,acc_levelset.delete_operator,acc_levelset.delete_time,acc_levelset.status,level_name,level_timeseg_id, acc_timeseg.timeseg_name");
            strSql.Append(" FROM acc_levelset left join acc_timeseg on acc_timeseg.id=acc_levelset.level_timeseg_id) AS AA");

            // strWhere is appended verbatim after WHERE and must be a complete condition. A blank
            // string returns all levels, and null throws on Trim.
            if (strWhere.Trim() != "")
            {
                strSql.Append(" where " + strWhere);
            }
            return DbHelperSQL.Query(strSql.ToString());
		}
        /// <summary>
        /// 初始化数据表
        /// </summary>
        public void InitTable()
        {
            // Empties acc_levelset with TRUNCATE; the two link tables are not touched here.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("truncate table acc_levelset");
            DbHelperSQL.ExecuteSql(strSql.ToString());
        }

		#endregion  BasicMethod
	}
}
