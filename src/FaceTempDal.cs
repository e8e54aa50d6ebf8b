/*
 * Reads and writes rows of the FaceTemp table, each holding a face template blob with its user
 * number, pin, face id and flags, behind the IFaceTemp interface. Single-row inserts, deletes,
 * lookups and flag updates go through DbHelperSQL, using either parameterised SQL or SQL text
 * supplied by the caller. The bulk insert and both update paths instead open an ADODB recordset
 * through DbHelperADODB, set fields by column name and save each row with Update. DataConvert
 * turns a DataRow from GetModel, or from a caller's GetList result, into a FaceTemp model.
 * DbHelperSQL uses the connection string that SqlDalPlug assigns when it loads.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using OBMEVAN.Data.IDAL;
using OBMEVAN.Data.DBUtility;//Please add references
using ADODB;
using OBMEVAN.Data.Model;
using System.Collections.Generic;
namespace OBMEVAN.Data.SqlDbDAL {
    /// <summary>
    /// 数据访问类:FaceTemp
    /// </summary>
    public class FaceTempDal : IFaceTemp {
        public FaceTempDal() { }

        #region  BasicMethod

        /// <summary>
        /// 得到最大ID
        /// </summary>
        public int GetMaxId() {
            // Asks the shared helper for the largest TEMPLATEID in FaceTemp; the returned number
            // is whatever GetMaxID computes from that column.
            return DbHelperSQL.GetMaxID("TEMPLATEID", "FaceTemp");
        }

        /// <summary>
        /// 是否存在该记录
        /// </summary>
        public bool Exists(int TEMPLATEID) {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select count(1) from FaceTemp");
            strSql.Append(" where TEMPLATEID=@TEMPLATEID");
            SqlParameter[] parameters = {
					new SqlParameter("@TEMPLATEID", SqlDbType.Int,4)			};
            parameters[0].Value = TEMPLATEID;

            // The count query and its parameter go to DbHelperSQL.Exists, which turns the count
            // into the boolean returned here.
            return DbHelperSQL.Exists(strSql.ToString(), parameters);
        }


        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(OBMEVAN.Data.Model.FaceTemp model) {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into FaceTemp(");
            // TEMPLATEID is not in the column list, so its value is left to the table. SIZE and
            // FACEID are bracketed so they are read as column names.
            strSql.Append("USERNO,[SIZE],pin,[FACEID],VALID,RESERVE,ACTIVETIME,VFCOUNT,TEMPLATE,FaceType)");
            strSql.Append(" values (");
            strSql.Append("@USERNO,@SIZE,@pin,@FACEID,@VALID,@RESERVE,@ACTIVETIME,@VFCOUNT,@TEMPLATE,@FaceType)");
            // Values are assigned below by array index, so the order here must match: index 0 is
            // @USERNO and index 9 is @FaceType.
            SqlParameter[] parameters = {
					new SqlParameter("@USERNO", SqlDbType.NVarChar,24),
					new SqlParameter("@SIZE", SqlDbType.Int,4),
					new SqlParameter("@pin", SqlDbType.Int,4),
					new SqlParameter("@FACEID", SqlDbType.Int,4),
                    new SqlParameter("@VALID", SqlDbType.Int,4),
					new SqlParameter("@RESERVE", SqlDbType.Int,4),
					new SqlParameter("@ACTIVETIME", SqlDbType.Int,4),
					new SqlParameter("@VFCOUNT", SqlDbType.Int,4),
					new SqlParameter("@TEMPLATE", SqlDbType.Binary),
					new SqlParameter("@FaceType", SqlDbType.TinyInt)
                    };
            // UserId goes into the USERNO column and Pin into an Int parameter, while DataConvert
            // reads UserNo back as an int and Pin as a string.
            parameters[0].Value = model.UserId;
            parameters[1].Value = model.Size;
            parameters[2].Value = model.Pin;
            parameters[3].Value = model.FaceId;
            parameters[4].Value = model.Valid;
            parameters[5].Value = model.Reserve;
            parameters[6].Value = model.ActiveTime;
            parameters[7].Value = model.VFCOUNT;
            // @TEMPLATE is declared as Binary with no size, so ADO.NET takes the length from the
            // byte array assigned here.
            parameters[8].Value = model.Template;
            parameters[9].Value = model.FaceType;

            // Returns whatever ExecuteSql reports, which Delete in this class treats as an
            // affected-row count; it is not the new TEMPLATEID.
            return DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
        }
        /// <summary>
        /// 批量增加数据
        /// </summary>
        public void Add(List<FaceTemp> list) {
            // A null or empty list does nothing and opens no connection.
            if (list != null && list.Count > 0) {
                using DbHelperADODB helper = new DbHelperADODB();
                helper.Open();
                // adCmdTableDirect opens the FaceTemp table itself as the recordset, so rows can
                // be appended without writing an insert statement.
                Recordset recordset = helper.GetRecordSet("FaceTemp", CommandTypeEnum.adCmdTableDirect);
                foreach (FaceTemp model in list) {
                    // AddNew starts a blank row for this model, and the Update call below saves it
                    // before the loop moves to the next model.
                    recordset.AddNew(Type.Missing, Type.Missing);
                    recordset.Fields["UserNo"].Value = model.UserId;
                    recordset.Fields["Size"].Value = model.Size;
                    recordset.Fields["Pin"].Value = model.Pin;
                    recordset.Fields["FaceId"].Value = model.FaceId;
                    recordset.Fields["Valid"].Value = model.Valid;
                    recordset.Fields["Reserve"].Value = model.Reserve;
                    recordset.Fields["ActiveTime"].Value = model.ActiveTime;
                    recordset.Fields["VFCOUNT"].Value = model.VFCOUNT;
                    recordset.Fields["Template"].Value = model.Template;
                    recordset.Fields["FaceType"].Value = model.FaceType;

                    recordset.Update(Type.Missing, Type.Missing);
                }
                // The recordset is closed before the helper's connection; the using declaration
                // then disposes the helper.
                recordset.Close();
                helper.Close();
            }
        }

        /// <summary>
        /// 更新一条数据
        /// </summary>
        public bool Update(OBMEVAN.Data.Model.FaceTemp model) {
            using DbHelperADODB helper = new DbHelperADODB();
            helper.Open();
            // 过滤掉不必要的记录，以缩小查找范围
            Recordset recordset = helper.GetRecordSet("Select * from FaceTemp Where TemplateId=" + model.TemplateId.ToString(), CommandTypeEnum.adCmdText);
            // A count above zero means a row with this TemplateId was loaded, and the assignments
            // below change the row the recordset is positioned on.
            if (recordset.RecordCount > 0) {
                // 修改要求字段的值
                recordset.Fields["UserNo"].Value = model.UserId;
                recordset.Fields["Size"].Value = model.Size;
                recordset.Fields["Pin"].Value = model.Pin;
                recordset.Fields["FaceId"].Value = model.FaceId;
                recordset.Fields["Valid"].Value = model.Valid;
                recordset.Fields["Reserve"].Value = model.Reserve;
                recordset.Fields["ActiveTime"].Value = model.ActiveTime;
                recordset.Fields["VFCOUNT"].Value = model.VFCOUNT;
                recordset.Fields["Template"].Value = model.Template;
                recordset.Fields["FaceType"].Value = model.FaceType;

                // Writes the changed fields back through the open recordset.
                recordset.Update(Type.Missing, Type.Missing);

                recordset.Close();
                helper.Close();
                return true;
            } else {
                recordset.Close();
                helper.Close();
                // False tells the caller no row had this TemplateId and nothing was written.
                return false;
            }

        }
        /// <summary>
        /// 批量更新数据
        /// </summary>
        public void Update(List<FaceTemp> list) {
            if (list != null && list.Count > 0) {
                using DbHelperADODB helper = new DbHelperADODB();
                helper.Open();
                // The whole table is opened once, and each model is then located inside it with
                // Find instead of running one query per model.
                Recordset recordset = helper.GetRecordSet("FaceTemp", CommandTypeEnum.adCmdTableDirect);
                foreach (FaceTemp model in list) {
                    //移动到第一条记录
                    if (recordset.RecordCount > 0) {
                        // Find searches forward from the current row, so the cursor is reset to
                        // the first row for every model. Otherwise, a model whose row lies before
                        // the previous match would not be found. MoveFirst is skipped when the
                        // table is empty.
                        recordset.MoveFirst();
                    }

                    //查找对应的记录
                    recordset.Find(string.Format("TemplateId={0}", model.TemplateId), 0,
                                SearchDirectionEnum.adSearchForward, Type.Missing);
                    // When nothing matches, Find leaves the cursor at EOF, so models with an
                    // unknown TemplateId are skipped without any error.
                    if (!recordset.EOF) {
                        recordset.Fields["UserNo"].Value = model.UserId;
                        recordset.Fields["Size"].Value = model.Size;
                        recordset.Fields["Pin"].Value = model.Pin;
                        recordset.Fields["FaceId"].Value = model.FaceId;
                        recordset.Fields["Valid"].Value = model.Valid;
                        recordset.Fields["Reserve"].Value = model.Reserve;
                        recordset.Fields["ActiveTime"].Value = model.ActiveTime;
                        recordset.Fields["VFCOUNT"].Value = model.VFCOUNT;
                        recordset.Fields["Template"].Value = model.Template;
                        recordset.Fields["FaceType"].Value = model.FaceType;

                        recordset.Update(Type.Missing, Type.Missing);
                    }
                }

                // The recordset is closed only after every model has been processed; the using
                // declaration disposes the helper.
                recordset.Close();
                helper.Close();
            }
        }

        /// <summary>
        /// 删除一条数据
        /// </summary>
        public bool Delete(int TEMPLATEID) {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from FaceTemp ");
            strSql.Append(" where TEMPLATEID=@TEMPLATEID");
            SqlParameter[] parameters = {
					new SqlParameter("@TEMPLATEID", SqlDbType.Int,4)			};
            parameters[0].Value = TEMPLATEID;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            // Returns true only when at least one row was removed, so an unknown TEMPLATEID gives
            // false.
            if (rows > 0) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// 删除多条数据
        /// </summary>
        public bool DeleteList(string strWhere) {
            StringBuilder strSql = new StringBuilder();
            // strWhere is appended as raw SQL right after 'where 0>1 '. Because 0>1 is always
            // false, rows go only when strWhere adds an OR clause. Example: " or pin=5" deletes
            // the pin-5 rows, and an empty strWhere deletes nothing.
            strSql.Append("delete from FaceTemp where 0>1 ");
            strSql.Append(strWhere);
            int rows = DbHelperSQL.ExecuteSql(strSql.ToString());
            if (rows > 0) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// 删除PIN串中的所有数据
        /// </summary>
        public bool DeleteByPinList(string PinList) {
            // Null, empty or blank input counts as success without touching the database.
            if (PinList == null || "" == PinList.Trim()) {
                return true;
            }
            // Every comma-separated entry must parse as an int, or int.Parse throws before any SQL
            // runs; a trailing comma produces an empty entry that also throws.
            string[] pins = PinList.Split(',');
            SqlParameter[] parameters = new SqlParameter[pins.Length];
            for (int n = 0; n < pins.Length; n++) {
                parameters[n] = new SqlParameter("@pin" + n, SqlDbType.Int, 4);
                parameters[n].Value = int.Parse(pins[n]);
                // Each pin text is replaced by its parameter name, so for "3,7" the statement
                // becomes "pin in (@pin0,@pin1)" with the values 3 and 7.
                pins[n] = parameters[n].ParameterName;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from FaceTemp where pin in (" + string.Join(",", pins) + ")");
            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            // Any result of zero or more returns true, so deleting no rows still counts as
            // success.
            if (rows >= 0) {
                return true;
            } else {
                return false;
            }
        }


        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public OBMEVAN.Data.Model.FaceTemp DataConvert(DataRow dr) {
            OBMEVAN.Data.Model.FaceTemp model = new OBMEVAN.Data.Model.FaceTemp();
            // Each column is copied only when it is neither null nor empty text. DBNull.ToString()
            // returns an empty string, so a NULL column leaves the model's default value. Every
            // named column must exist in the row's table, or the indexer throws.
            if (dr["TEMPLATEID"] != null && dr["TEMPLATEID"].ToString() != "") {
                model.TemplateId = int.Parse(dr["TEMPLATEID"].ToString());
            }
            if (dr["UserNo"] != null && dr["UserNo"].ToString() != "") {
                // UserNo must hold integer text, or int.Parse throws a FormatException.
                model.UserId = int.Parse(dr["UserNo"].ToString());
            }
            if (dr["Size"] != null && dr["Size"].ToString() != "") {
                model.Size = int.Parse(dr["Size"].ToString());
            }
            if (dr["Pin"] != null && dr["Pin"].ToString() != "") {
                // Pin is kept as text here, unlike the Int parameter used when inserting.
                model.Pin = dr["Pin"].ToString();
            }
            if (dr["FaceId"] != null && dr["FaceId"].ToString() != "") {
                model.FaceId = int.Parse(dr["FaceId"].ToString());
            }
            if (dr["Valid"] != null && dr["Valid"].ToString() != "") {
                model.Valid = int.Parse(dr["Valid"].ToString());
            }
            if (dr["Reserve"] != null && dr["Reserve"].ToString() != "") {
                model.Reserve = int.Parse(dr["Reserve"].ToString());
            }
            if (dr["ActiveTime"] != null && dr["ActiveTime"].ToString() != "") {
                model.ActiveTime = int.Parse(dr["ActiveTime"].ToString());
            }
            if (dr["VFCOUNT"] != null && dr["VFCOUNT"].ToString() != "") {
                model.VFCOUNT = int.Parse(dr["VFCOUNT"].ToString());
            }
            if (dr["Template"] != null && dr["Template"].ToString() != "") {
                // Template is cast straight to byte[], so the column must come back as binary
                // data.
                model.Template = (byte[])dr["Template"];
            }
            if (dr["FaceType"] != null && dr["FaceType"].ToString() != "") {
                // FaceType is parsed as a byte, so a stored value above 255 throws an
                // OverflowException.
                model.FaceType = byte.Parse(dr["FaceType"].ToString());
            }

            return model;
        }
        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public OBMEVAN.Data.Model.FaceTemp GetModel(int TEMPLATEID) {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("select TEMPLATEID,UserNo,Size,Pin,[FaceId],Valid,Reserve,ActiveTime,VFCOUNT,Template,FaceType from FaceTemp ");
            strSql.Append(" where TEMPLATEID=@TEMPLATEID");
            SqlParameter[] parameters = {
					new SqlParameter("@TEMPLATEID", SqlDbType.Int,4)			};
            parameters[0].Value = TEMPLATEID;

            DataSet ds = DbHelperSQL.Query(strSql.ToString(), parameters);

            // Returns null when there is no DataSet, no table or no row; only the first row is
            // converted.
            if (ds != null) {
                if (ds.Tables.Count > 0) {
                    if (ds.Tables[0].Rows.Count > 0) {
                        return DataConvert(ds.Tables[0].Rows[0]);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 获得数据列表
        /// </summary>
        public DataSet GetList(string strWhere) {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select TEMPLATEID,UserNo,Size,Pin,[FaceId],Valid,Reserve,ActiveTime,VFCOUNT,Template,FaceType ");
            strSql.Append(" FROM FaceTemp ");
            // strWhere is inserted after "where" as raw SQL text. A null strWhere throws on Trim,
            // whereas GetUserId_FaceTempCountDic accepts null.
            if (strWhere.Trim() != "") {
                strSql.Append(" where " + strWhere);
            }
            return DbHelperSQL.Query(strSql.ToString());
        }

        /// <summary>
        /// 获得一个字典集合 键是UserNo，值是每个UserNo下的FaceTemp个数
        /// </summary>
        /// <param name="Filter">筛选条件</param>
        public Dictionary<int, int> GetUserId_FaceTempCountDic(string Filter) {
            Dictionary<int, int> dic_UserNo_TempCountNet = new Dictionary<int, int>();

            StringBuilder strSql = new StringBuilder();
            strSql.Append("Select Count(TEMPLATEID) as TemplateCount,UserNo From FaceTemp ");
            // Filter is placed before Group by, so it restricts the rows before they are counted.
            if (Filter != null && Filter.Trim() != "") {
                strSql.Append("where " + Filter);
            }
            // Grouping by UserNo yields one row per stored UserNo text, so the Add call below only
            // meets a duplicate key if two texts parse to the same int, such as "01" and "1".
            strSql.Append(" Group by UserNo ");
            DataTable dtUserCount = DbHelperSQL.Query(strSql.ToString()).Tables[0];
            int tmpUserNo, tmpTemplateCount;
            foreach (DataRow dr in dtUserCount.Rows) {
                // Rows whose count or UserNo is not integer text are skipped; for example, a
                // UserNo of "A12" never appears in the result.
                if (!int.TryParse(dr["TemplateCount"].ToString(), out tmpTemplateCount)) {
                    continue;
                }
                if (!int.TryParse(dr["UserNo"].ToString(), out tmpUserNo)) {
                    continue;
                }
                dic_UserNo_TempCountNet.Add(tmpUserNo, tmpTemplateCount);
            }

            return dic_UserNo_TempCountNet;
        }

        public void InitTable() {
            StringBuilder strSql = new StringBuilder();
            // Truncate removes every row of FaceTemp in one statement.
            strSql.Append("truncate table FaceTemp");
            DbHelperSQL.ExecuteSql(strSql.ToString());
        }

        /// <summary>
        /// 获取PIN,id,FACEID的字典表
        /// </summary>
        /// <returns>Dictionary[pin,Dictionary[templateid,faceid]]</returns>
        public Dictionary<int, Dictionary<int, int>> GetPIN_FaceIdDic() {
            Dictionary<int, Dictionary<int, int>> dic = new Dictionary<int, Dictionary<int, int>>();
            // Rows arrive ordered by pin and then faceid, so within a pin the first template read
            // for each faceid is the one kept.
            string sql = "Select TemplateId,pin,faceid from FaceTemp order by pin,faceid";
            DataSet ds = DbHelperSQL.Query(sql);
            if (ds == null || ds.Tables.Count <= 0) return dic;
            DataTable dt = ds.Tables[0];
            int templateId, pin, faceId;
            foreach (DataRow dr in dt.Rows) {
                // A failed TryParse leaves the value at 0, so a NULL or non-numeric field is
                // grouped under pin 0 or faceid 0 rather than skipped.
                int.TryParse(dr["TemplateId"].ToString(), out templateId);
                int.TryParse(dr["pin"].ToString(), out pin);
                int.TryParse(dr["faceId"].ToString(), out faceId);
                Dictionary<int, int> tmp;
                if (!dic.ContainsKey(pin)) {
                    tmp = new Dictionary<int, int>();
                    // The first row seen for a pin starts that pin's inner map.
                    tmp.Add(templateId, faceId);
                    dic.Add(pin, tmp);
                }
                else {
                    tmp = dic[pin];
                    // A faceid already present under this pin is not added again. Example: the
                    // rows (10,5,1), (11,5,1) and (12,5,2) give pin 5 -> {10:1, 12:2}.
                    if (!tmp.ContainsValue(faceId)) {
                        tmp.Add(templateId, faceId);
                    }
                    // tmp is the same dictionary already stored under pin, so this assignment
                    // leaves dic unchanged.
                    dic[pin] = tmp;
                }
            }
            return dic;
        }

        /// <summary>
        /// 获取指定的字段值
        /// </summary>
        public DataTable GetFields(string Fields, string strWhere) {
            // Fields and strWhere are formatted into the SQL as raw text; a null or empty strWhere
            // adds no where clause. Only the first result table is returned.
            string sql = "Select {0} from FaceTemp {1}";
            DataSet ds = DbHelperSQL.Query(string.Format(sql, Fields, string.IsNullOrEmpty(strWhere) ? "" : (" where " + strWhere)));
            return ds.Tables[0];
        }

        /// <summary>
        /// 把FaceTemp表中符合条件的记录的StateMigrationFlag字段都设置为1
        /// </summary>
        public bool Update_StateMigrationFlag(int TEMPLATEID) {
            StringBuilder strSql = new StringBuilder();
            // StateMigrationFlag is written as the string '1', and the method returns true only
            // when a row with this TEMPLATEID was updated.
            strSql.Append("update FaceTemp set StateMigrationFlag='1' ");
            strSql.Append(" where TEMPLATEID=@TEMPLATEID ");
            SqlParameter[] parameters = {
					new SqlParameter("@TEMPLATEID", SqlDbType.Int,4)			};
            parameters[0].Value = TEMPLATEID;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            if (rows > 0) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// 把FaceTemp表中符合条件的记录的StateMigrationFlag字段都设置为1
        /// </summary>
        /// <param name="lists"></param>
        /// <returns></returns>
        public bool UpdateList_StateMigrationFlag(List<int> lists) {
            StringBuilder strSqltmp = new StringBuilder();
            String StringInID = String.Empty;
            //拼接sql语句：
            if (lists != null && lists.Count > 0) {
                //拼接字符串类型的，使用stringBulider类，拼接速度快！准确，直观。


                for (int i = 0; i < lists.Count; i++) {
                    // Builds a comma-joined ID list, so [4,9] gives "4,9," and the trailing comma
                    // is stripped below.
                    strSqltmp.Append(lists[i].ToString()).Append(",");
                }
                //去除最后一个","
                if (strSqltmp.ToString().Length > 0) {
                    strSqltmp.Remove(strSqltmp.Length - 1, 1);
                }
                //转成string类型：
                StringInID = strSqltmp.ToString();

                StringBuilder strSql = new StringBuilder();
                strSql.Append("update FaceTemp set StateMigrationFlag='1' ");
                strSql.Append(" where TEMPLATEID in (" + StringInID + ")");
                int i_flag = DbHelperSQL.ExecuteSql(strSql.ToString());
                // Any non-negative result counts as success, even when no TEMPLATEID matched. A
                // null or empty list skips the query and returns false.
                return i_flag >= 0 ? true : false;
            }
            return false;
        }

        #endregion  BasicMethod
    }
}
