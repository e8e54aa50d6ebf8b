/*
 * Plugs the SQL Server data-access classes into the host application. Load copies the host's
 * connection string into the static DbHelperSQL and DbHelperSqlDbEx, subscribes to
 * connection-string changes so both stay in step, and registers one DAL instance per IDAL
 * interface. Registration is skipped when an IAccDoor service already exists. UnLoad unsubscribes
 * and removes the IAccDoor service.
 */
using System;
using OBMEVAN.Framework;
using OBMEVAN.Data.DBUtility;
using System.ComponentModel.Design;
using OBMEVAN.Data.IDAL;

namespace OBMEVAN.Data.SqlDbDAL
{
    public class SqlDalPlug : PluginBase
    {
        public SqlDalPlug()
        {
            // Records the assembly that holds this plugin in the PluginBase property PlugAssembly.
            PlugAssembly = typeof(SqlDalPlug).Assembly;
        }

        public override void Load()
        {
            base.Load();

            // Without a host Application, the plugin sets no connection string, subscribes to
            // nothing and registers no services.
            if (Application == null) return;
            // The handler copies later connection-string changes into the same two helpers that
            // are set just below.
            Application.ConnectionStringChangedEvent += new EventHandler(Application_ConnectionStringChangedEvent);
            DbHelperSQL.connectionString = Application.ConnectionString;
            DbHelperSqlDbEx.ConnectionString = Application.ConnectionString;

            object findService = Application.GetService(typeof(OBMEVAN.Data.IDAL.IAccDoor));
            // IAccDoor serves as the marker for the whole group: if it is already registered, no
            // service is added, so a second Load adds no services.
            if (findService != null) return;

            // Each interface is registered with one instance created here, and that instance is
            // what the host holds for the interface.
            Application.AddService(typeof(IDAL.IAccDoor), new AccDoorDal());
            Application.AddService(typeof(IDAL.IUserInfo),new UserInfoDal());
            Application.AddService(typeof(IDAL.IDepartments),new DepartmentsDal());
            Application.AddService(typeof(IDAL.IAuthGroup),new AuthGroupDal());
            Application.AddService(typeof(IDAL.IAuthGroupPermissions),new AuthGroupPermissionsDal());
            Application.AddService(typeof(IDAL.IAuthPermission),new AuthPermissionDal());
            Application.AddService(typeof(IDAL.IAuthUser),new AuthUserDal());
            Application.AddService(typeof(IDAL.ITemplate), new TemplateDal());
            Application.AddService(typeof(IDAL.IPersonnelIssuecard),new PersonnelIssuecardDal());
            Application.AddService(typeof(IDAL.IPersonnelArea),new PersonnelAreaDal());
            Application.AddService(typeof(IDAL.IMachines), new MachinesDal());
            Application.AddService(typeof(IDAL.IAccHolidays),new AccHolidaysDal());
            Application.AddService(typeof(IDAL.IAccTimeseg), new AccTimesegDal());
            Application.AddService(typeof(IDAL.IAccAntiback),new AccAntibackDal());
            Application.AddService(typeof(IDAL.IAccInterlock),new AccInterlockDal());
            Application.AddService(typeof(IDAL.IAccLinkAgeIo),new AccLinkAgeIoDal());
            Application.AddService(typeof(IDAL.IAccFirstOpen), new AccFirstOpenDal());
            Application.AddService(typeof(IDAL.IAccLevelset),new AccLevelsetDal());
            Application.AddService(typeof(IDAL.IAccFirstOpenEmp),new AccFirstOpenEmpDal());
            Application.AddService(typeof(IDAL.IAccMorecardempGroup),new AccMorecardempGroupDal());
            Application.AddService(typeof(IDAL.IAccMorecardGroup), new AccMorecardGroupDal());
            Application.AddService(typeof(IDAL.IAccMorecardset), new AccMorecardsetDal());
            Application.AddService(typeof(IDAL.IAccLevelsetEmp), new AccLevelsetEmpDal());
            Application.AddService(typeof(IDAL.IAccLevelsetDoorGroup), new AccLevelsetDoorGroupDal());
            Application.AddService(typeof(IDAL.IAccMap), new AccMapDal());
            Application.AddService(typeof(IDAL.IAccMapdoorpos), new AccMapdoorposDal());
            Application.AddService(typeof(IDAL.IAccMonitorLog), new AccMonitorLogDal());
            Application.AddService(typeof(IDAL.ICheckInOut), new CheckInOutDal());
            Application.AddService(typeof(IDAL.ILevelDataClass), new LevelDataClassDal());
            Application.AddService(typeof(IDAL.IDeptAdmin), new DeptAdminDal());
            Application.AddService(typeof(IDAL.IAreaAdmin), new AreaAdminDal());
            Application.AddService(typeof(IDAL.IActionLog), new ActionLogDal());
            Application.AddService(typeof(IDAL.IDbBackUpLog), new DbBackUpLogDal());
            Application.AddService(typeof(IDAL.IIClockDsTime), new IClockDsTimeDal());
            Application.AddService(typeof(IDAL.IAccWiegandfmt), new AccWiegandfmtDal());
            Application.AddService(typeof(IDAL.IDevCmds), new DevCmdsDal());
            Application.AddService(typeof(IDAL.IAttParam), new AttParamDal());
            Application.AddService(typeof(IDAL.IFingerVein), new FingerVeinDal());
            Application.AddService(typeof(IDAL.IAccReader), new AccReaderDal());
            Application.AddService(typeof(IDAL.IAccAuxiliary), new AccAuxiliaryDal());
            // IFaceTemp resolves to the FaceTempDal instance created here, and IReportField, a few
            // lines below, resolves to ReportFieldDAL.
            Application.AddService(typeof(IDAL.IFaceTemp), new FaceTempDal());
            Application.AddService(typeof(IDAL.ISTD_WiegandFmt), new STD_WiegandFmtDAL());
            Application.AddService(typeof(IDAL.IBioTemplate), new BioTemplateDAL());
            Application.AddService(typeof(IDAL.ICustomReport), new CustomReportDAL());
            Application.AddService(typeof(IDAL.IReportField), new ReportFieldDAL());
        }

        void Application_ConnectionStringChangedEvent(object sender, EventArgs e)
        {
            // Re-reads the host's string on every change event and gives both helpers the same
            // value.
            DbHelperSQL.connectionString = Application.ConnectionString;
            DbHelperSqlDbEx.ConnectionString = Application.ConnectionString;
        }

        public override void UnLoad()
        {
            base.UnLoad();

            if (Application == null) return;
            // A freshly created delegate still unsubscribes the handler, because delegates to the
            // same instance method on the same target compare equal.
            Application.ConnectionStringChangedEvent -= new EventHandler(Application_ConnectionStringChangedEvent);
            object findService = Application.GetService(typeof(OBMEVAN.Data.IDAL.IAccDoor));
            // Nothing is removed when IAccDoor is not registered.
            if (findService == null) return;


            // Only IAccDoor is removed. Because Load tests IAccDoor alone, a later Load finds it
            // missing and runs all the registrations again.
            Application.RemoveService(typeof(IDAL.IAccDoor));
        }
    }
}
