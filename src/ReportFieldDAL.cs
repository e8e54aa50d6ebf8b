/*
 * Stores and reads ReportField rows, each linking a CRId to a table name, a field name and a
 * display position, behind the IReportField interface. Single inserts, deletes and queries go
 * through DbHelperSQL. The list insert instead appends rows through an ADODB recordset inside a
 * transaction opened on DbHelperADODB. DataConvert maps a result row to a ReportField model for
 * GetModel and for callers of GetList.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using OBMEVAN.Data.IDAL;
using OBMEVAN.Data.DBUtility;
using ADODB;
using OBMEVAN.Data.Model;
using System.Collections.Generic;
namespace OBMEVAN.Data.SqlDbDAL {
    /// <summary>
    /// 数据访问类:ReportField
    /// </summary>
    public class ReportFieldDAL : IReportField {
        public ReportFieldDAL() { }

        #region  BasicMethod

        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(OBMEVAN.Data.Model.ReportField model) {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into ReportField(");
            // Column names are bracketed so they are read as identifiers, and the @p_ parameters
            // are filled by index below.
            strSql.Append("[CRId],[TableName],[FieldName],[ShowIndex])");
            strSql.Append(" values (");
            strSql.Append("@p_CRId,@p_TableName,@p_FieldName,@p_ShowIndex)");
            SqlParameter[] parameters = {
					new SqlParameter("@p_CRId", SqlDbType.Int,4),
					new SqlParameter("@p_TableName", SqlDbType.NVarChar,50),
					new SqlParameter("@p_FieldName", SqlDbType.NVarChar,50),
					new SqlParameter("@p_ShowIndex", SqlDbType.Int,4)};
            parameters[0].Value = model.CRId;
            parameters[1].Value = model.TableName;
            parameters[2].Value = model.FieldName;
            parameters[3].Value = model.ShowIndex;

            // Returns the ExecuteSql result, not any identifier of the new row.
            return DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
        }
        /// <summary>
        /// 增加一条数据
        /// </summary>
        public int Add(List<ReportField> lstModel) {
            // Counts the appended rows, so after the loop it equals lstModel.Count.
            int i = 0;
            DbHelperADODB helper = new DbHelperADODB();
            helper.Open();
            // The transaction starts before the recordset opens, so every row appended below
            // belongs to it and is committed together after the loop.
            helper.BeginTransaction();
            Recordset recordset = helper.GetRecordSet("ReportField", CommandTypeEnum.adCmdTableDirect);
            for (int m = 0; m < lstModel.Count; m++) {
                // Each pass starts a blank row, fills the four columns by name and saves the row
                // with Update.
                recordset.AddNew(Type.Missing, Type.Missing);
                recordset.Fields["CRId"].Value = lstModel[m].CRId;
                recordset.Fields["TableName"].Value = lstModel[m].TableName;
                recordset.Fields["FieldName"].Value = lstModel[m].FieldName;
                recordset.Fields["ShowIndex"].Value = lstModel[m].ShowIndex;
                recordset.Update(Type.Missing, Type.Missing);
                i++;
            }
            // The commit runs only after every model has been appended.
            helper.CommitTransaction();
            // Releases the helper once the transaction is committed.
            helper.Dispose();
            return i;

        }
        /// <summary>
        /// 删除一条数据
        /// </summary>
        public bool Delete(int CRId, string TableName, string FieldName) {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from ReportField ");
            // A row is removed only when CRId, TableName and FieldName all match, and the method
            // returns true when at least one row went.
            strSql.Append(" where CRId=@p_CRId and TableName=@p_TableName and FieldName=@p_FieldName");
            SqlParameter[] parameters = {
					new SqlParameter("@p_CRId", SqlDbType.Int,4),
					new SqlParameter("@p_TableName", SqlDbType.NVarChar,50),
					new SqlParameter("@p_FieldName", SqlDbType.NVarChar,50)			};
            parameters[0].Value = CRId;
            parameters[1].Value = TableName;
            parameters[2].Value = FieldName;

            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            if (rows > 0) {
                return true;
            } else {
                return false;
            }
        }

        public bool DeleteByReportIdList(string Idlist) {
            // Idlist must be comma-separated integers: null throws on Split, and an empty or
            // non-numeric entry throws in int.Parse before any SQL runs. For "2,8", the clause
            // becomes "CRId in (@p_CRId0,@p_CRId1)".
            string[] ids = Idlist.Split(',');
            SqlParameter[] parameters = new SqlParameter[ids.Length];
            for (int n = 0; n < ids.Length; n++) {
                parameters[n] = new SqlParameter("@p_CRId" + n, SqlDbType.Int, 4);
                parameters[n].Value = int.Parse(ids[n]);
                ids[n] = parameters[n].ParameterName;
            }
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete from ReportField ");
            strSql.Append(" where CRId in (" + string.Join(",", ids) + ")  ");
            int rows = DbHelperSQL.ExecuteSql(strSql.ToString(), parameters);
            // Here deleting no rows returns false, whereas DeleteByPinList returns true in that
            // case.
            if (rows > 0) {
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public OBMEVAN.Data.Model.ReportField DataConvert(DataRow dr) {
            OBMEVAN.Data.Model.ReportField model = new OBMEVAN.Data.Model.ReportField();
            // NULL columns render as empty text and are skipped, leaving the model's defaults;
            // CRId and ShowIndex must hold integer text.
            if (dr["CRId"] != null && dr["CRId"].ToString() != "") {
                model.CRId = int.Parse(dr["CRId"].ToString());
            }
            if (dr["TableName"] != null && dr["TableName"].ToString() != "") {
                model.TableName = dr["TableName"].ToString();
            }
            if (dr["FieldName"] != null && dr["FieldName"].ToString() != "") {
                model.FieldName = dr["FieldName"].ToString();
            }
            if (dr["ShowIndex"] != null && dr["ShowIndex"].ToString() != "") {
                model.ShowIndex = int.Parse(dr["ShowIndex"].ToString());
            }

            return model;
        }
        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public OBMEVAN.Data.Model.ReportField GetModel(int Id) {

            StringBuilder strSql = new StringBuilder();
            strSql.Append("SELECT [CRId],[TableName],[FieldName],[ShowIndex] FROM [ReportField] ");
            // The filter uses the Id column, which is not in the select list, so the returned
            // model carries only CRId, TableName, FieldName and ShowIndex.
            strSql.Append(" where Id=" + Id.ToString());

            DataSet ds = DbHelperSQL.Query(strSql.ToString());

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
            strSql.Append("SELECT [CRId],[TableName],[FieldName],[ShowIndex] FROM [ReportField] ");
            // strWhere is appended as raw SQL after "where", and a null strWhere throws on Trim.
            if (strWhere.Trim() != "") {
                strSql.Append(" where " + strWhere);
            }
            return DbHelperSQL.Query(strSql.ToString());
        }

        public void InitTable() {
            StringBuilder strSql = new StringBuilder();
            // Removes every ReportField row in one statement.
            strSql.Append("Truncate Table ReportField");
            DbHelperSQL.ExecuteSql(strSql.ToString());
        }

        #endregion  BasicMethod
    }
}
