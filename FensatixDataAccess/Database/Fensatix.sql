-- Fensatix database: every table and view the program's SQL reads or writes, and the rows a
-- first start needs. (clinic, clinic_days, stockdiscrepancyreport and stocktakeline are used
-- only by code left out of the build and are not here.) Run once against an empty database:
--     sqlcmd -S <server> -d Fensatix -i Fensatix.sql
-- Sign-in after setup: admin@fensatix.local, password Admin#2026 (change it at once).

create schema backupschema;
GO

-- People, users, roles and sessions. A customer, user or clinician is a person row plus a row
-- keyed by person_id; users and clinician hold no column named like a person column, since the
-- code joins them to person with unqualified column names.
create table dbo.person (
    id int identity(1,1) primary key,
    created datetime not null default getdate(),
    userass int null,
    firstname nvarchar(100) not null,
    othernames nvarchar(150) null,
    address nvarchar(250) null,
    country nvarchar(100) null,
    city nvarchar(100) null,
    phone nvarchar(50) null,
    email nvarchar(150) null,
    isinactive bit not null default 0
);

create table dbo.users (
    person_id int not null primary key,
    email nvarchar(150) null unique,
    passcode nvarchar(128) not null
);

create table dbo.roles (
    id int identity(1,1) primary key,
    rolename nvarchar(50) not null unique
);

create table dbo.userroles (
    userid int not null,
    roleid int not null,
    primary key (userid, roleid)
);

create table dbo.userlocations (
    userid int not null,
    locationid int not null,
    primary key (userid, locationid)
);

create table dbo.session_data (
    id int identity(1,1) primary key,
    locationid int not null,
    userid int not null,
    device nvarchar(200) not null default '',
    starttime datetime not null default getdate(),
    endtime datetime null,
    session_status int not null default 0
);

create table dbo.clinician (
    person_id int not null primary key,
    is_consultant bit not null default 0,
    specialty nvarchar(100) not null default '',
    qualification nvarchar(100) not null default '',
    department int not null default 0,
    title nvarchar(50) not null default '',
    fees decimal(18,2) not null default 0,
    follow_up_fees decimal(18,2) not null default 0
);

create table dbo.customer (
    person_id int not null primary key,
    acctnumber nvarchar(50) null,
    openingbalance decimal(18,2) not null default 0,
    currentbalance decimal(18,2) not null default 0,
    creditlimit decimal(18,2) not null default -1,
    copayerid int null,
    lastvisit datetime null,
    isdefault bit not null default 0
);

-- Locations and settings.
create table dbo.business_location (
    id int identity(1,1) primary key,
    loc_name nvarchar(150) not null unique,
    is_store bit not null default 0,
    contains_inventory bit not null default 0,
    email nvarchar(150) null,
    country nvarchar(100) null,
    city nvarchar(100) null,
    loc_address nvarchar(250) null,
    phone nvarchar(50) null,
    administrator int not null,
    is_inactive bit not null default 0,
    created datetime not null default getdate(),
    userass int not null default 0,
    isdefault bit not null default 0,
    business_location int not null default 0
);

create table dbo.applicationsettings (
    settingname nvarchar(100) not null primary key,
    settingvalue nvarchar(4000) null
);

create table dbo.appstatus (
    statusname nvarchar(100) not null primary key,
    statusvalue int not null default 0
);

-- Accounts and parties.
create table dbo.cashacct (
    id int identity(1,1) primary key,
    acctname nvarchar(150) not null,
    acctdesc nvarchar(250) null,
    acctnum nvarchar(50) null,
    accttype int not null default 0,
    openingbalance decimal(18,2) not null default 0,
    currentbalance decimal(18,2) not null default 0,
    userass int not null default 0,
    isinactive bit not null default 0,
    created datetime not null default getdate(),
    isdefault bit not null default 0
);

create table dbo.expenseitems (
    id int identity(1,1) primary key,
    expname nvarchar(150) not null unique,
    acctnumber nvarchar(50) null,
    isinactive bit not null default 0,
    expenseDesc nvarchar(250) null,
    openingbalance decimal(18,2) not null default 0,
    currentbalance decimal(18,2) not null default 0,
    created datetime not null default getdate(),
    userass int not null default 0,
    isdefault bit not null default 0
);

create table dbo.supplier (
    id int identity(1,1) primary key,
    created datetime not null default getdate(),
    userass int not null default 0,
    suppname nvarchar(150) not null,
    othernames nvarchar(150) null,
    suppcountry nvarchar(100) null,
    suppcity nvarchar(100) null,
    suppaddress nvarchar(250) null,
    phonenum nvarchar(50) null,
    email nvarchar(150) null,
    isinactive bit not null default 0,
    openingbalance decimal(18,2) not null default 0,
    currentbalance decimal(18,2) not null default 0,
    isdefault bit not null default 0
);

-- Money transactions. payment holds customer refunds (custid, returnid), supplier payments
-- (suppid, purchid) and expense payments (expenseid); the other two party columns stay null.
-- The last three columns are backupschema.payment's, in its order: the expense payment's delete
-- copies a row with select *, while the supplier payment's names the columns it fills.
create table dbo.payment (
    id int identity(1,1) primary key,
    transactiondate datetime not null default getdate(),
    created datetime not null default getdate(),
    userass int not null,
    amount decimal(18,2) not null default 0,
    sessionid int not null,
    locationid int not null,
    acctid int not null,
    explanation nvarchar(500) null,
    custid int null,
    suppid int null,
    expenseid int null,
    purchid int null,
    returnid int null,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table dbo.receipt (
    id int identity(1,1) primary key,
    transactiondate datetime not null default getdate(),
    created datetime not null default getdate(),
    userass int not null,
    amount decimal(18,2) not null default 0,
    sessionID int not null,
    locationid int not null,
    custid int not null,
    acctid int not null,
    explanation nvarchar(500) null,
    salesid int null
);

create table dbo.interaccounttransfer (
    id int identity(1,1) primary key,
    fromaccount int not null,
    toaccount int not null,
    explanation nvarchar(500) null,
    amount decimal(18,2) not null default 0,
    transactiondate datetime not null default getdate(),
    transferstatus int not null default 0,
    created datetime not null default getdate(),
    userass int not null,
    sessionid int not null,
    locationid int not null
);

-- Inventory transactions: a header and its lines (txid = header id). A sale line for a service
-- carries the service id in serviceid (and in itmid).
create table dbo.sales (
    id int identity(1,1) primary key,
    transactiondate datetime not null default getdate(),
    created datetime not null default getdate(),
    userass int not null,
    total decimal(18,2) not null default 0,
    sessionID int not null,
    amountpaid decimal(18,2) not null default 0,
    custid int not null,
    note nvarchar(500) null,
    othercharges decimal(18,2) not null default 0,
    discount decimal(18,2) not null default 0,
    duedate datetime not null default getdate(),
    iscredit_userass int null,
    dispensedsessionid int null,
    invoicestatus int not null default 0,
    locationid int not null,
    iscredit_sessionID int null
);

create table dbo.salesline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0,
    serviceid int null
);

create table dbo.returnsin (
    id int identity(1,1) primary key,
    created datetime not null default getdate(),
    userass int not null,
    sessionID int not null,
    locationid int not null,
    transactiondate datetime not null default getdate(),
    note nvarchar(500) null,
    discount decimal(18,2) not null default 0,
    othercharges decimal(18,2) not null default 0,
    total decimal(18,2) not null default 0,
    amountpaid decimal(18,2) not null default 0,
    salesid int null,
    custid int not null,
    refundstatus int not null default 0
);

create table dbo.returnsinline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table dbo.returnsout (
    id int identity(1,1) primary key,
    created datetime not null default getdate(),
    userass int not null,
    sessionID int not null,
    locationid int not null,
    transactiondate datetime not null default getdate(),
    note nvarchar(500) null,
    discount decimal(18,2) not null default 0,
    othercharges decimal(18,2) not null default 0,
    total decimal(18,2) not null default 0,
    amountpaid decimal(18,2) not null default 0,
    purchaseid int null,
    suppid int not null,
    refundstatus int not null default 0
);

create table dbo.returnsoutline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table dbo.purchase (
    id int identity(1,1) primary key,
    created datetime not null default getdate(),
    userass int not null,
    sessionID int not null,
    locationid int not null,
    transactiondate datetime not null default getdate(),
    discount decimal(18,2) not null default 0,
    othercharges decimal(18,2) not null default 0,
    amountpaid decimal(18,2) not null default 0,
    extreference nvarchar(100) null,
    suppid int not null,
    duedate datetime not null default getdate(),
    invoicestatus int not null default 0,
    total decimal(18,2) not null default 0
);

create table dbo.purchaseline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table dbo.purchaseorder (
    id int identity(1,1) primary key,
    total decimal(18,2) not null default 0,
    transactiondate datetime not null default getdate(),
    duedate datetime not null default getdate(),
    created datetime not null default getdate(),
    userass int not null,
    sessionID int not null,
    locationID int not null,
    supplierid int not null,
    orderstatus int not null default 0
);

create table dbo.purchaseorderline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0
);

create table dbo.requisition (
    id int identity(1,1) primary key,
    transactiondate datetime not null default getdate(),
    created datetime not null default getdate(),
    userass int not null,
    total decimal(18,2) not null default 0,
    sessionID int not null,
    destinationid nvarchar(150) not null default '',
    note nvarchar(500) null,
    othercharges decimal(18,2) not null default 0,
    discount decimal(18,2) not null default 0,
    invoicestatus int not null default 0,
    locationid int not null
);

create table dbo.requisitionline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table dbo.siv (
    id int identity(1,1) primary key,
    transactiondate datetime not null default getdate(),
    created datetime not null default getdate(),
    userass int not null,
    total decimal(18,2) not null default 0,
    sessionID int not null,
    destinationid int not null,
    note nvarchar(500) null,
    othercharges decimal(18,2) not null default 0,
    discount decimal(18,2) not null default 0,
    invoicestatus int not null default 0,
    locationid int not null
);

create table dbo.sivline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table dbo.srv (
    id int identity(1,1) primary key,
    transactiondate datetime not null default getdate(),
    created datetime not null default getdate(),
    userass int not null,
    total decimal(18,2) not null default 0,
    sessionID int not null,
    sourceid nvarchar(150) not null default '',
    note nvarchar(500) null,
    othercharges decimal(18,2) not null default 0,
    discount decimal(18,2) not null default 0,
    invoicestatus int not null default 0,
    locationid int not null
);

create table dbo.srvline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table dbo.inventorytransfer (
    id int identity(1,1) primary key,
    total decimal(18,2) not null default 0,
    transactiondate datetime not null default getdate(),
    created datetime not null default getdate(),
    userass int not null,
    sessionID int not null,
    locationID int not null,
    fromlocation int not null,
    tolocation int not null
);

create table dbo.inventorytransferline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table dbo.writeoff (
    id int identity(1,1) primary key,
    created datetime not null default getdate(),
    userass int not null,
    sessionID int not null,
    locationid int not null,
    transactiondate datetime not null default getdate(),
    total decimal(18,2) not null default 0,
    explanation nvarchar(500) null,
    expenseid int not null,
    writeoffstatus int not null default 0
);

create table dbo.writeoffline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0
);

create table dbo.recurringsales (
    id int identity(1,1) primary key,
    referencesalesid int not null,
    frequency int not null default 0,
    totalnumber int not null default 0,
    currentnumber int not null default 0,
    isactive bit not null default 1,
    cycletrackcount int not null default 0,
    userass int not null,
    created datetime not null default getdate()
);

create table dbo.deathregister (
    transactiontype nvarchar(100) not null,
    id int not null,
    party nvarchar(250) null,
    totalamount decimal(18,2) not null default 0,
    initiallydeletedby nvarchar(200) null,
    permanentlydeletedby nvarchar(200) null,
    initiallydeletedon datetime null,
    permanentlydeletedon datetime not null default getdate()
);

create table dbo.stockdiscrepancyreportline (
    reportid int not null,
    itmid int not null,
    actualstockbalance decimal(18,4) not null default 0,
    differenceinquantity decimal(18,4) not null default 0,
    differenceintotalcost decimal(18,2) not null default 0,
    differenceintotalprice decimal(18,2) not null default 0
);

-- Catalogue: products (drug products add a drug_product row), services, groups, shelves, and
-- stock. activeinventory holds every stock item, inactive ones flagged isinactive; its
-- quantities per location are in inventory_balance_by_location.
create table dbo.product (
    id int identity(1,1) primary key,
    product_name nvarchar(200) not null,
    order_level int null,
    optimum_quantity int null,
    emergency_order_level int null,
    groupname nvarchar(100) null default '',
    isinactive bit not null default 0,
    defaultmarkup decimal(18,2) not null default 0,
    barcode nvarchar(100) null,
    created datetime not null default getdate(),
    userass int not null default 0,
    openingbalance decimal(18,4) not null default 0,
    manufacturer nvarchar(150) null,
    marketer nvarchar(150) null,
    tag nvarchar(250) null,
    components nvarchar(500) null,
    groupid int null,
    subgroupid int null
);

create table dbo.drug (
    id int identity(1,1) primary key,
    drug_name nvarchar(200) not null,
    max_daily_dose nvarchar(100) null
);

create table dbo.drug_product (
    product_id int not null primary key,
    is_branded bit not null default 0,
    manufacturer nvarchar(150) null,
    ma_holder nvarchar(150) null,
    country_manufactured nvarchar(100) null,
    dosage_form nvarchar(100) null
);

create table dbo.drug_active_ingredients (
    drug_id int not null,
    drug_product_id int not null,
    amount_per_unit nvarchar(100) null
);

create table dbo.drug_product_class (
    drug_product_id int not null,
    class nvarchar(100) not null
);

create table dbo.service (
    id int identity(1,1) primary key,
    serv_name nvarchar(200) not null,
    cost decimal(18,2) not null default 0,
    price decimal(18,2) not null default 0,
    unitOfSale nvarchar(50) not null default 'Service',
    expdate datetime null,
    barcode nvarchar(100) null,
    description nvarchar(500) null,
    groupname nvarchar(100) not null default '',
    business_location int not null,
    isinactive bit not null default 0,
    created datetime not null default getdate(),
    userass int not null default 0,
    usagecount int not null default 0,
    lastused datetime not null default getdate(),
    unique (serv_name, business_location)
);

create table dbo.invgroup (
    id int identity(1,1) primary key,
    groupname nvarchar(64) not null unique,
    parentid int null,
    created datetime not null default getdate(),
    userass int not null default 0,
    is_inactive bit not null default 0,
    isdefault bit not null default 0
);

create table dbo.shelf (
    id int identity(1,1) primary key,
    shelfname nvarchar(100) not null,
    parentid int null,
    is_inactive bit not null default 0,
    created datetime not null default getdate(),
    userass int not null default 0
);

create table dbo.activeinventory (
    id int identity(1,1) primary key,
    product int not null,
    batch_no nvarchar(100) null,
    manufacturingDate datetime null,
    exp_date datetime null,
    unit_cost decimal(18,2) not null default 0,
    markup decimal(18,2) not null default 0,
    unit_price decimal(18,2) not null default 0,
    wholesale_price decimal(18,2) not null default 0,
    quantity_on_hand decimal(18,4) not null default 0,
    unitOfSale nvarchar(50) not null default 'Pieces',
    shelfname nvarchar(100) not null default '',
    business_location int not null,
    openingbalance decimal(18,4) not null default 0,
    isinactive bit not null default 0,
    created datetime not null default getdate(),
    userass int not null default 0,
    usagecount int not null default 0,
    lastused datetime not null default getdate(),
    shelfid int null,
    subshelfid int null
);

create table dbo.inventory_balance_by_location (
    inventoryid int not null,
    currentbalance decimal(18,4) not null default 0,
    locationid int not null,
    primary key (inventoryid, locationid)
);
GO

create view dbo.inactiveinventory as
    select id, product, batch_no, manufacturingDate, exp_date, unit_cost, markup, unit_price,
        wholesale_price, quantity_on_hand, unitOfSale, shelfname, business_location, openingbalance,
        isinactive, created, userass, usagecount, lastused, shelfid, subshelfid
    from dbo.activeinventory
    where isinactive = 1;
GO

-- Recycle bin (schema backupschema). Deleted transactions are copied here with who deleted them
-- (deletedbyname, deletedbyid) and when (backupdate), and their lines alongside; ids are plain
-- ints, since they keep the live row's id. cashacct, expenseitems and interaccounttransfer are
-- copied with "insert ... select *" and so match their live tables column for column, with no
-- extra columns.
create table backupschema.cashacct (
    id int not null,
    acctname nvarchar(150) not null,
    acctdesc nvarchar(250) null,
    acctnum nvarchar(50) null,
    accttype int not null,
    openingbalance decimal(18,2) not null,
    currentbalance decimal(18,2) not null,
    userass int not null,
    isinactive bit not null,
    created datetime not null,
    isdefault bit not null
);

create table backupschema.expenseitems (
    id int not null,
    expname nvarchar(150) not null,
    acctnumber nvarchar(50) null,
    isinactive bit not null,
    expenseDesc nvarchar(250) null,
    openingbalance decimal(18,2) not null,
    currentbalance decimal(18,2) not null,
    created datetime not null,
    userass int not null,
    isdefault bit not null
);

create table backupschema.interaccounttransfer (
    id int not null,
    fromaccount int not null,
    toaccount int not null,
    explanation nvarchar(500) null,
    amount decimal(18,2) not null,
    transactiondate datetime not null,
    transferstatus int not null,
    created datetime not null,
    userass int not null,
    sessionid int not null,
    locationid int not null
);

create table backupschema.payment (
    id int not null,
    transactiondate datetime not null,
    created datetime not null,
    userass int not null,
    amount decimal(18,2) not null default 0,
    sessionid int not null,
    locationid int not null,
    acctid int not null,
    explanation nvarchar(500) null,
    custid int null,
    suppid int null,
    expenseid int null,
    purchid int null,
    returnid int null,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.receipt (
    id int not null,
    transactiondate datetime not null,
    created datetime not null,
    userass int not null,
    amount decimal(18,2) not null default 0,
    sessionID int not null,
    locationid int not null,
    custid int not null,
    acctid int not null,
    explanation nvarchar(500) null,
    salesid int null,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.sales (
    id int not null,
    transactiondate datetime not null,
    created datetime not null,
    userass int not null,
    total decimal(18,2) not null default 0,
    sessionID int not null,
    amountpaid decimal(18,2) not null default 0,
    custid int not null,
    note nvarchar(500) null,
    othercharges decimal(18,2) not null default 0,
    discount decimal(18,2) not null default 0,
    duedate datetime not null default getdate(),
    iscredit_userass int null,
    dispensedsessionid int null,
    invoicestatus int not null default 0,
    locationid int not null,
    iscredit_sessionID int null,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.salesline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0,
    serviceid int null
);

create table backupschema.returnsin (
    id int not null,
    created datetime not null,
    userass int not null,
    sessionID int not null,
    locationid int not null,
    transactiondate datetime not null,
    note nvarchar(500) null,
    discount decimal(18,2) not null default 0,
    othercharges decimal(18,2) not null default 0,
    total decimal(18,2) not null default 0,
    amountpaid decimal(18,2) not null default 0,
    salesid int null,
    custid int not null,
    refundstatus int not null default 0,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.returnsinline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table backupschema.returnsout (
    id int not null,
    created datetime not null,
    userass int not null,
    sessionID int not null,
    locationid int not null,
    transactiondate datetime not null,
    note nvarchar(500) null,
    discount decimal(18,2) not null default 0,
    othercharges decimal(18,2) not null default 0,
    total decimal(18,2) not null default 0,
    amountpaid decimal(18,2) not null default 0,
    purchaseid int null,
    suppid int not null,
    refundstatus int not null default 0,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.returnsoutline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table backupschema.purchase (
    id int not null,
    created datetime not null,
    userass int not null,
    sessionID int not null,
    locationid int not null,
    transactiondate datetime not null,
    discount decimal(18,2) not null default 0,
    othercharges decimal(18,2) not null default 0,
    amountpaid decimal(18,2) not null default 0,
    extreference nvarchar(100) null,
    suppid int not null,
    duedate datetime not null default getdate(),
    invoicestatus int not null default 0,
    total decimal(18,2) not null default 0,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.purchaseline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table backupschema.purchaseorder (
    id int not null,
    total decimal(18,2) not null default 0,
    transactiondate datetime not null,
    duedate datetime not null default getdate(),
    created datetime not null,
    userass int not null,
    sessionID int not null,
    locationID int not null,
    supplierid int not null,
    orderstatus int not null default 0,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.purchaseorderline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0
);

create table backupschema.requisition (
    id int not null,
    transactiondate datetime not null,
    created datetime not null,
    userass int not null,
    total decimal(18,2) not null default 0,
    sessionID int not null,
    destinationid nvarchar(150) not null default '',
    note nvarchar(500) null,
    othercharges decimal(18,2) not null default 0,
    discount decimal(18,2) not null default 0,
    invoicestatus int not null default 0,
    locationid int not null,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.requisitionline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table backupschema.siv (
    id int not null,
    transactiondate datetime not null,
    created datetime not null,
    userass int not null,
    total decimal(18,2) not null default 0,
    sessionID int not null,
    destinationid int not null,
    note nvarchar(500) null,
    othercharges decimal(18,2) not null default 0,
    discount decimal(18,2) not null default 0,
    invoicestatus int not null default 0,
    locationid int not null,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.sivline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table backupschema.srv (
    id int not null,
    transactiondate datetime not null,
    created datetime not null,
    userass int not null,
    total decimal(18,2) not null default 0,
    sessionID int not null,
    sourceid nvarchar(150) not null default '',
    note nvarchar(500) null,
    othercharges decimal(18,2) not null default 0,
    discount decimal(18,2) not null default 0,
    invoicestatus int not null default 0,
    locationid int not null,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.srvline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table backupschema.inventorytransfer (
    id int not null,
    total decimal(18,2) not null default 0,
    transactiondate datetime not null,
    created datetime not null,
    userass int not null,
    sessionID int not null,
    locationID int not null,
    fromlocation int not null,
    tolocation int not null,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.inventorytransferline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0,
    discounttype int not null default 0,
    discountvalue decimal(18,2) not null default 0
);

create table backupschema.writeoff (
    id int not null,
    created datetime not null,
    userass int not null,
    sessionID int not null,
    locationid int not null,
    transactiondate datetime not null,
    total decimal(18,2) not null default 0,
    explanation nvarchar(500) null,
    expenseid int not null,
    writeoffstatus int not null default 0,
    backupdate datetime not null default getdate(),
    deletedbyname nvarchar(200) not null default '',
    deletedbyid int not null default 0
);

create table backupschema.writeoffline (
    txid int not null,
    itmid int not null,
    qty decimal(18,4) not null,
    unitprice decimal(18,2) not null default 0,
    unitcost decimal(18,2) not null default 0
);
GO

-- First-start rows. Person 1 is the walk-in customer (the settings' default customer id is 1);
-- person 2 is the administrator, who has the Super and Admin roles and administers location 1.
-- The administrator's passcode is the upper-case hex SHA-512 of the UTF-8 password.
set identity_insert dbo.roles on;
insert into dbo.roles (id, rolename) values
    (1, 'Super'), (2, 'Admin'), (3, 'Sales'), (4, 'Cashier'), (5, 'Inventory'), (6, 'Operations');
set identity_insert dbo.roles off;

set identity_insert dbo.person on;
insert into dbo.person (id, userass, firstname, othernames, email, isinactive) values
    (1, 2, 'Walk-in', 'Customer', null, 0),
    (2, 2, 'Administrator', null, 'admin@fensatix.local', 0);
set identity_insert dbo.person off;

insert into dbo.users (person_id, email, passcode) values
    (2, 'admin@fensatix.local', '0AE089527D05E7CA147909B93DC4C287F54718C0247BE280AE105D801C695537E237F069D229468C4B535412615F5A637833005179BF298843D5236EBEACA482');

insert into dbo.userroles (userid, roleid) values (2, 1), (2, 2);

insert into dbo.customer (person_id, isdefault) values (1, 1);

set identity_insert dbo.business_location on;
insert into dbo.business_location (id, loc_name, is_store, contains_inventory, administrator, is_inactive, userass, isdefault, business_location) values
    (1, 'Main Store', 1, 1, 2, 0, 2, 1, 1),
    (2, 'Ward Store', 1, 1, 2, 0, 2, 0, 1);
set identity_insert dbo.business_location off;

insert into dbo.userlocations (userid, locationid) values (2, 1);

set identity_insert dbo.supplier on;
insert into dbo.supplier (id, userass, suppname, isdefault) values (1, 2, 'Default Supplier', 1);
set identity_insert dbo.supplier off;

set identity_insert dbo.cashacct on;
insert into dbo.cashacct (id, acctname, acctdesc, accttype, userass, isdefault) values
    (1, 'Cash at Hand', 'Cash held at the till', 0, 2, 1),
    (2, 'Bank Account', 'Main bank account', 1, 2, 0);
set identity_insert dbo.cashacct off;

set identity_insert dbo.expenseitems on;
insert into dbo.expenseitems (id, expname, expenseDesc, userass, isdefault) values
    (1, 'General Expenses', 'Default expense account', 2, 1);
set identity_insert dbo.expenseitems off;

set identity_insert dbo.invgroup on;
insert into dbo.invgroup (id, groupname, userass, isdefault) values (1, 'General', 2, 1);
set identity_insert dbo.invgroup off;

set identity_insert dbo.shelf on;
insert into dbo.shelf (id, shelfname, userass) values (1, 'Main Shelf', 2);
set identity_insert dbo.shelf off;

-- Active ingredients the New Drug Product screen offers; no screen adds them.
set identity_insert dbo.drug on;
insert into dbo.drug (id, drug_name, max_daily_dose) values (1, 'Paracetamol', '4000 mg'),
    (2, 'Amoxicillin', '3000 mg'), (3, 'Clavulanic Acid', '375 mg'), (4, 'Ibuprofen', '2400 mg'),
    (5, 'Metronidazole', '2000 mg');
set identity_insert dbo.drug off;

-- Settings, each with the value FensatixSettings.LoadSettings falls back to when the row is
-- missing; flags are '1'/'0' (read with cast(settingvalue as bit)), maxallowableshortage is read
-- with cast(settingvalue as decimal), defaultcustomer as a number.
insert into dbo.applicationsettings (settingname, settingvalue) values
    ('companyaffiliation', ''),
    ('companyname', 'Sample Trading, Limited'),
    ('companyaddress', 'Software, Drugs and Packaging'),
    ('companyphone', 'info@sample-trading.example - 08000000000'),
    ('receiptfooter', 'Thanks for your Patronage'),
    ('companylogo', 'logo'),
    ('default', ''),
    ('sales', ''),
    ('cashregister', ''),
    ('pickup', ''),
    ('maxallowableshortage', '100'),
    ('enablecopayment', '0'),
    ('enablediscount', '0'),
    ('enablereturns', '1'),
    ('enablefulltrust', '1'),
    ('administrustedpro', '1'),
    ('allownegativeinventory', '0'),
    ('sellexpireditem', '0'),
    ('roundupprices', '1'),
    ('nonadmincanUpdateinventoryquantity', '1'),
    ('allowsalestomakepurchase', '1'),
    ('updateproductdetailsonpurchase', '1'),
    ('allowuserstoviewowntotals', '1'),
    ('allowuserstoviewhistory', '1'),
    ('allowcashiertomakepaymment', '1'),
    ('allowcashiertomaketransfer', '1'),
    ('hidecustomerhistory', '1'),
    ('showhistorypanel', '1'),
    ('showqueuepanel', '1'),
    ('showostrackerpanel', '1'),
    ('showitemsinunpaidinvoice', '1'),
    ('showitemsinpaidinvoice', '1'),
    ('showbarcodeinunpaidinvoice', '1'),
    ('showbarcodeinpaidinvoice', '1'),
    ('autosubmitpayment', '1'),
    ('closewithshortage', '1'),
    ('printreceiptafterpayment', '1'),
    ('enablewholesale', '1'),
    ('showcustomerbalanceoninvoice', '0'),
    ('defaultcustomer', '1');

insert into dbo.appstatus (statusname, statusvalue) values
    ('settingschanged', 0),
    ('FensatixSettingschanged', 0);
GO
