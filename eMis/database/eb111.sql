-- eMis schema (SQLite standing in for Jet): every table the code names; date columns are datetime, holding 'yyyy-MM-dd HH:mm:ss' text.
create table access (id integer primary key, s text, c text, d text, e text, cc text, cd text, ce text, tablename text, permission text);
create table application (id integer primary key, application text, parameterlist text, valuelist text, library text, class text, method text);
create table fn_asset (id integer primary key, s text, c text, e text, d text, ass text, type text, ccurrency text, bfund double, efund double, byy int, bmm int, months int, years int, volume double);
create table fn_asset_consumption (id integer primary key, s text, c text, e text, ass text, yy int, mm int, consumption double);
create table fn_asset_depreciation (id integer primary key, s text, c text, e text, d text, ass text, ccurrency text, yy int, mm int, fund double, ir text);
create table leave_record (id integer primary key, s text, c text, e text, leave text, bdate datetime, edate datetime, hours double, description text);
create view leave as select * from leave_record;
create table leave_adjustment (id integer primary key, s text, c text, e text, leave text, ddate datetime, hours double);
create table leave_specification (id integer primary key, s text, c text, e text, leave text, hours text, annual text, either text);
create table payroll_record (id integer primary key, s text, c text, e text, yy text, mm text, column00 double, column01 double, column02 double, column03 double, column04 double, column05 double, column06 double, column07 double, column08 double, column09 double);
create table payroll_salary (id integer primary key, s text, c text, e text, ddate datetime, ssalary double);
create table payroll_specification (id integer primary key, s text, c text, e text, sequence int, tablecolumn text, formula text);
create table pl_machine (id integer primary key, s text, c text, e text, ass text, pgroup text, mpriority double default 0);
create table pl_machine_capacity (id integer primary key, s text, c text, e text, p text, ass text, capacity double);
create table pl_machine_inventory (id integer primary key, s text, c text, e text, ass text, ddate datetime, quantity double);
create table pl_machine_output (id integer primary key, s text, c text, e text, type text, yy int, mm int, dd int, ass text, pgroup text, uhour double, mpriority double, xs int, delta double, whour double);
create table pl_machine_workday (id integer primary key, s text, c text, e text, workday int, hours double);
create table pl_machine_worktime (id integer primary key, s text, c text, e text, type text, ass text, bdate datetime, edate datetime);
create table pl_product (id integer primary key, s text, c text, e text, p text, pgroup text, opriority double default 0, dpriority double default 0, yield double);
create table pl_product_assembly (id integer primary key, s text, c text, e text, p text, sp text, ratio double);
create table pl_product_assembly_tree (id integer primary key, s text, c text, e text, pasid text, p text);
create table pl_product_demand (id integer primary key, s text, c text, e text, type text, yy int, mm int, dd int, p text, oquantity double, fquantity double, dquantity double default 0);
create table pl_product_output (id integer primary key, s text, c text, e text, type text, yy int, mm int, dd int, p text, pgroup text, oquantity double, dquantity double, iquantity double default 0, opriority double, dpriority double, xs1 int, xs2 int, delta double, pquantity double);
create table pl_product_production (id integer primary key, s text, c text, e text, type text, yy int, mm int, dd int, p text, pgroup text, ass text, xs int, pquantity double, whour double);
create table product_trade (id integer primary key, s text, c text, e text, ddate datetime, p text, quantity double);
create table store_in (id integer primary key, s text, c text, e text, ddate datetime, store text, code text, product text, quantity double, price double, instore text default 'n');
create table store_out (id integer primary key, s text, c text, e text, store text, code text, product text, quantity double, cost double default 0);
create table store_stock (id integer primary key, s text, c text, e text, ddate datetime, store text, code text, product text, quantity double, price double);
create table user_address (id integer primary key, s text, c text, e text, address text, phone text);
create table user_group (id integer primary key, s text, c text, e text, d text, sd text);
create table user_profession (id integer primary key, s text, c text, e text, bdate datetime);
create table user_pwd (id integer primary key, s text, c text, e text, pwd text);
create table room (id integer primary key, s text, c text, e text, room text, description text);
create table room_booking (id integer primary key, s text, c text, e text, cc text, ce text, room text, bdate datetime, edate datetime, ir text, description text);
create table document (id integer primary key, s text, c text, e text, title text, class text, file text, description text);
create table weblink (id integer primary key, s text, c text, e text, title text, url text, description text);
create table survey_question (id integer primary key, s text, c text, e text, survey text, question text, answer text, mode text, classifiable text, description text);
create table survey_result (id integer primary key, s text, c text, e text, cc text, ce text, survey text, question text, answer text, class0 text, class1 text, class2 text, class3 text, class4 text, class5 text, class6 text, class7 text, class8 text, class9 text);
create table zz_language (id integer primary key, name text, English text);
create table zz_option (id integer primary key, parameter text, vvalue text);
create table zz_table (id integer primary key, tablename text, description text, enable text, rank int);
create table zz_table_apply (id integer primary key, tablename text, rtablename text, columnlist text, valuelist text, filter text);
create table zz_table_book (id integer primary key, tablename text, rtablename text, columnname text, bcolumnname text, ecolumnname text, bhh int, bmi int, ehh int, emi int, iinterval int);
create table zz_table_class (id integer primary key, tablename text, columnname text);
create table zz_table_file (id integer primary key, tablename text, columnname text, columntitle text);
create table zz_table_init (id integer primary key, sql0 text);
create table zz_table_link (id integer primary key, tablename text, columnname text, columnurl text);
create table zz_table_name (id integer primary key, tablename text, columnkey text, columnvalue text, rtablename text, rcolumnkey text, rcolumnvalue text);
create table zz_table_sum (id integer primary key, tablename text, columnsum text, columngroup text);
create table zz_table_survey (id integer primary key, tablename text, rtablename text);
create table zz_table_tree (id integer primary key, tablename text, columnname text);
create table zz_table_update (id integer primary key, tablename text, filter text);
create table zz_table_value (id integer primary key, tablename text, columnname text, [values] text);
create table zzlp_ax (id integer primary key, c text, lp text, ax text, b text);

insert into zz_option (parameter, vvalue) values ('language', 'English');
insert into zz_table (tablename, description, enable, rank) values
 ('fn_asset', 'assets', 'y', 1), ('fn_asset_consumption', 'asset consumption', 'y', 2), ('fn_asset_depreciation', 'asset depreciation', 'y', 3),
 ('leave_record', 'leave records', 'y', 4), ('leave_adjustment', 'leave adjustments', 'y', 5), ('leave_specification', 'leave specifications', 'y', 6),
 ('payroll_record', 'payroll records', 'y', 7), ('payroll_salary', 'salaries', 'y', 8), ('payroll_specification', 'payroll specifications', 'y', 9),
 ('pl_machine', 'machines', 'y', 10), ('pl_machine_capacity', 'machine capacities', 'y', 11), ('pl_machine_inventory', 'machine inventory', 'y', 12),
 ('pl_machine_output', 'machine output', 'y', 13), ('pl_machine_workday', 'machine workdays', 'y', 14), ('pl_machine_worktime', 'machine worktime', 'y', 15),
 ('pl_product', 'products', 'y', 16), ('pl_product_assembly', 'product assembly', 'y', 17), ('pl_product_assembly_tree', 'product assembly tree', 'y', 18),
 ('pl_product_demand', 'product demand', 'y', 19), ('pl_product_output', 'product output', 'y', 20), ('pl_product_production', 'product production', 'y', 21),
 ('product_trade', 'product trade', 'y', 22), ('store_in', 'store in', 'y', 23), ('store_out', 'store out', 'y', 24), ('store_stock', 'store stock', 'y', 25),
 ('room', 'rooms', 'y', 31), ('room_booking', 'room bookings', 'y', 32), ('document', 'documents', 'y', 33), ('weblink', 'links', 'y', 34),
 ('survey_question', 'survey questions', 'y', 35), ('survey_result', 'survey results', 'y', 36),
 ('user_address', 'addresses', 'y', 26), ('user_group', 'user groups', 'y', 27), ('user_profession', 'professions', 'y', 28), ('user_pwd', 'users', 'y', 29);
insert into access (s, c, cd, tablename, permission) select 'approved', '%c%', 'administrators', tablename, 'read;insert;update;delete' from zz_table;
insert into zz_table_sum (tablename, columnsum, columngroup) values ('store_stock', 'sum(quantity) as quantity', 'store,code');
insert into zz_language (name, English) values ('prefix like', 'prefix-like');
insert into application (application, parameterlist, valuelist, library, class, method) values
 ('depreciation', '', '', 'eMisApplication.dll', 'eMis.Depreciation', 'Build'),
 ('forecast', 'type', 'yy;qq;mm', 'eMisApplication.dll', 'eMis.Forecast', 'Build'),
 ('payroll', 'yy,mm', ',', 'eMisApplication.dll', 'eMis.Payroll', 'BuildPayroll'),
 ('initialise plan', 'type,byy,bmm,bdd,eyy,emm,edd', 'yy;qq;mm;dd,,,,,,', 'eMisApplication.dll', 'eMis.Planning', 'InitPlan'),
 ('build plan', 'type,byy,bmm,bdd,eyy,emm,edd,pgroup,objective', 'yy;qq;mm;dd,,,,,,,,product;facility', 'eMisApplication.dll', 'eMis.Planning', 'BuildPlan'),
 ('product groups', '', '', 'eMisApplication.dll', 'eMis.ProductGroup', 'Build'),
 ('product tree', '', '', 'eMisApplication.dll', 'eMis.ProductTree', 'Build'),
 ('sale', 'type,yy,mm,dd', 'yy;qq;mm;dd,,,', 'eMisApplication.dll', 'eMis.Sale', 'Build');
insert into zz_table (tablename, description, enable, rank) values ('application', 'applications', 'y', 30);
insert into access (s, c, cd, tablename, permission) values ('approved', null, 'administrators', 'application', 'read');
insert into zz_table_book (tablename, rtablename, columnname, bcolumnname, ecolumnname, bhh, bmi, ehh, emi, iinterval) values ('room', 'room_booking', 'room', 'bdate', 'edate', 8, 0, 18, 0, 60);
insert into zz_table_apply (tablename, rtablename, columnlist, valuelist) values ('room', 'room_booking', 's,c,e,cc,ce,room', '''approved'',c,e,''%c%'',''%e%'',room');
insert into zz_table_file (tablename, columnname, columntitle) values ('document', 'title,class,description', 'title');
insert into zz_table_class (tablename, columnname) values ('document', 'class');
insert into zz_table_link (tablename, columnname, columnurl) values ('weblink', 'title,url,description', 'url');
insert into zz_table_survey (tablename, rtablename) values ('survey_question', 'survey_result');
insert into zz_table_tree (tablename, columnname) values ('pl_product_assembly_tree', 'pasid');
