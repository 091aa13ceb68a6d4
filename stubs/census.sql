-- Stand-in for the Census project databases: the tables and columns that DradaTor reads or writes.
-- Each section, headed by its project's name, is run on that project's database X_Dat.db when the project is opened.

-- Resources01
CREATE TABLE IF NOT EXISTS tblDts (nID INTEGER PRIMARY KEY, tBriefDescription TEXT, nUsageType INTEGER, nStateID INTEGER,
	Level_2 INTEGER, Asset_Sub_status INTEGER, Invoice_Reference INTEGER, tShowInSummary TEXT, Reference_ID TEXT,
	Purchased_Date TEXT COLLATE DATETIME, Delivery_Date TEXT COLLATE DATETIME, Location INTEGER, Allocated_to_Department INTEGER,
	Supplier_Seller INTEGER, Unit_Price REAL, Related_License INTEGER, dLastInstallationsValidation TEXT COLLATE DATETIME);

-- Purchases&Agreements01
CREATE TABLE IF NOT EXISTS tblDts (nID INTEGER PRIMARY KEY, tBriefDescription TEXT, Invoice_Type INTEGER, Line_Item_Status INTEGER,
	Line_Item_Type INTEGER, Start_Date TEXT COLLATE DATETIME, End_Date TEXT COLLATE DATETIME, Auto_Create_Assets INTEGER,
	Asset_Type INTEGER, Quantity INTEGER, Department INTEGER, Location INTEGER, Reference_ID TEXT, Unit_Price REAL,
	Process_Pending INTEGER, Supplier INTEGER, Purchased_Date TEXT COLLATE DATETIME, Received_Date TEXT COLLATE DATETIME,
	dLastAssetsValidation TEXT COLLATE DATETIME, dLastUpdateDate TEXT COLLATE DATETIME);
CREATE TABLE IF NOT EXISTS tblLineItem (nID INTEGER, nRelID INTEGER);

-- LicenseManager01
CREATE TABLE IF NOT EXISTS tblDts (nID INTEGER PRIMARY KEY, Application_name_ INTEGER, Units INTEGER, nSubstateID INTEGER, Type INTEGER);
CREATE TABLE IF NOT EXISTS tblLMPurch (nID INTEGER, nRelID INTEGER);

-- Installations01
CREATE TABLE IF NOT EXISTS tblDts (nID INTEGER PRIMARY KEY, tSID TEXT, Application_Name TEXT, Vendor TEXT, Version TEXT,
	Asset_Type INTEGER, Installed_Date TEXT COLLATE DATETIME, Device_Name TEXT, Application_Platform INTEGER, tAppSID TEXT,
	Last_Imported_Timestamp TEXT COLLATE DATETIME, nSubstateID INTEGER);

-- InventoriedSoftware01
CREATE TABLE IF NOT EXISTS tblDts (nID INTEGER PRIMARY KEY, tSID TEXT, Application_Name TEXT, Vendor TEXT, Version TEXT,
	Asset_Type INTEGER, Key_Discovery___Application_Name TEXT);
