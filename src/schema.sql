CREATE TABLE [dbo].[LYY_USERQX] (
    [FUserID] NVARCHAR(50) NOT NULL,
    [CSname] NVARCHAR(100) NOT NULL,
    [Endtime] NVARCHAR(200) NULL
);
CREATE TABLE [dbo].[T_DSJ_DXPT_Location_config] (
    [ID] INT NOT NULL PRIMARY KEY,
    [Location_X] FLOAT NULL,
    [Location_Y] FLOAT NULL
);
