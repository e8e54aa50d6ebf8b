/*
 * Tests the report field service, which stores fields of reports keyed by report id, table name
 * and field name, with a show index. Every test starts from the same four rows. AddFields writes
 * one field alone and three as a list, so ids 1 to 4 follow that order.
 */
using System.Collections.Generic;
using OBMEVAN.Data.IDAL;
using OBMEVAN.Data.Model;
using Xunit;

namespace OBMEVAN.Data.SqlDbDAL.Tests
{
    public class ReportFieldTests
    {
        private readonly IReportField fields = Host.Service<IReportField>();

        public ReportFieldTests()
        {
            Host.Reset();
        }

        private static ReportField Field(int reportId, string fieldName, int showIndex)
        {
            return new ReportField { CRId = reportId, TableName = "USERINFO", FieldName = fieldName, ShowIndex = showIndex };
        }

        /// <summary>
        /// Fields 1 to 4: Name and Badge of report 1, Name of report 2, Card of report 3.
        /// </summary>
        private void AddFields()
        {
            Assert.Equal(1, fields.Add(Field(1, "Name", 0)));
            // The list Add returns the number written, 3.
            Assert.Equal(3, fields.Add(new List<ReportField> { Field(1, "Badge", 1), Field(2, "Name", 0), Field(3, "Card", 0) }));
        }

        [Fact]
        public void AddOneAndAList()
        {
            AddFields();

            Assert.Equal(4, fields.GetList("").Tables[0].Rows.Count);
            Assert.Equal("Card", fields.GetModel(4).FieldName);
        }

        [Fact]
        public void GetModelAndList()
        {
            AddFields();

            ReportField badge = fields.GetModel(2);
            Assert.Equal(1, badge.CRId);
            Assert.Equal("USERINFO", badge.TableName);
            Assert.Equal("Badge", badge.FieldName);
            Assert.Equal(1, badge.ShowIndex);
            Assert.Null(fields.GetModel(5));
            Assert.Equal(2, fields.GetList("CRId=1").Tables[0].Rows.Count);
        }

        [Fact]
        public void DeleteByFieldReportsAndInitTable()
        {
            AddFields();

            // A field is deleted by report, table and field name, not by id. Report 1 has no Card,
            // so the second call returns false.
            Assert.True(fields.Delete(1, "USERINFO", "Badge"));
            Assert.False(fields.Delete(1, "USERINFO", "Card"));
            Assert.Equal(1, fields.GetList("CRId=1").Tables[0].Rows.Count);
            // The comma-separated report ids remove report 1's remaining Name and report 3's Card,
            // leaving only report 2's row. The repeat finds nothing and returns false.
            Assert.True(fields.DeleteByReportIdList("1,3"));
            Assert.False(fields.DeleteByReportIdList("1,3"));
            Assert.Equal(1, fields.GetList("").Tables[0].Rows.Count);

            // InitTable leaves the table empty.
            fields.InitTable();
            Assert.Equal(0, fields.GetList("").Tables[0].Rows.Count);
        }
    }
}
