-- Table read by MISConstants.Init (select * from MIS_Constant); Counter is its AutoNumber key
CREATE TABLE MIS_Constant (
    Counter INTEGER PRIMARY KEY AUTOINCREMENT,
    Dossier VARCHAR(50),
    Constant VARCHAR(50),
    Value VARCHAR(255),
    MoreInfo VARCHAR(255)
);
