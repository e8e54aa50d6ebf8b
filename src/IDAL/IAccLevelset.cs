/*
 * Declares the access-level data access that Program.cs fetches from the host's service container
 * by this interface's type; Program.cs then reads a timeseg_name column from its GetList result,
 * which the AccLevelset model has no property for.
 */
using System.Data;
using OBMEVAN.Data.Model;

namespace OBMEVAN.Data.IDAL
{
    /// <summary>
    /// Data access to access levels (acc_levelset).
    /// </summary>
    public interface IAccLevelset
    {
        int GetMaxId();
        bool Exists(int id);
        int Search(string strdata);
        bool Exists(string name);
        bool Exists(int id, string name);
        int Add(AccLevelset model);
        bool Update(AccLevelset model);
        bool Delete(int id);
        bool DeleteList(string idlist);
        bool DeleteByTimeID(int id);
        AccLevelset DataConvert(DataRow dr);
        AccLevelset GetModel(int id);
        DataSet GetList(string strWhere);
        void InitTable();
    }
}
