/*
 * Declares the data access to the links between access levels and doors that AccLevelsetDoorGroup
 * models, with single and list forms of Add, and deletes by id, by level, by door or by an id
 * list.
 */
using System.Collections.Generic;
using System.Data;
using OBMEVAN.Data.Model;

namespace OBMEVAN.Data.IDAL
{
    /// <summary>
    /// Data access to the links of access levels to doors (acc_levelset_door_group).
    /// </summary>
    public interface IAccLevelsetDoorGroup
    {
        int GetMaxId();
        bool Exists(int id);
        int Add(AccLevelsetDoorGroup model);
        int Add(List<AccLevelsetDoorGroup> list);
        bool Update(AccLevelsetDoorGroup model);
        bool Delete(int id);
        bool DeleteByAcclevelsetID(int id);
        bool DeleteByDoorID(int id);
        bool DeleteList(string idlist);
        AccLevelsetDoorGroup DataConvert(DataRow dr);
        AccLevelsetDoorGroup GetModel(int id);
        DataSet GetList(string strWhere);
        Dictionary<int, List<int>> GetLevelsetMachineIdDic();
        void InitTable();
    }
}
