-- The tables that the DALs work on, for SQL Server.
create table acc_timeseg (
    id int identity(1,1) primary key,
    timeseg_name nvarchar(50)
);

create table acc_door (
    id int identity(1,1) primary key,
    door_no int,
    device_id int
);

create table acc_levelset (
    id int identity(1,1) primary key,
    change_operator nvarchar(50),
    change_time datetime,
    create_operator nvarchar(50),
    create_time datetime,
    delete_operator nvarchar(50),
    delete_time datetime,
    status int,
    level_name nvarchar(50),
    level_timeseg_id int
);

create table acc_levelset_door_group (
    id int identity(1,1) primary key,
    acclevelset_id int,
    accdoor_id int,
    accdoor_no_exp int,
    accdoor_device_id int,
    level_timeseg_id int
);

create table acc_levelset_emp (
    id int identity(1,1) primary key,
    acclevelset_id int
);

create table FaceTemp (
    TEMPLATEID int identity(1,1) primary key,
    USERNO nvarchar(24),
    [SIZE] int,
    pin int,
    FACEID int,
    VALID int,
    RESERVE int,
    ACTIVETIME int,
    VFCOUNT int,
    TEMPLATE image,
    FaceType tinyint,
    StateMigrationFlag int
);

create table ReportField (
    Id int identity(1,1) primary key,
    CRId int,
    TableName nvarchar(50),
    FieldName nvarchar(50),
    ShowIndex int
);
