-- Test data, loaded after the schema into the test site's databases.
insert into user_pwd (s, c, e, pwd) values ('approved', 'ACME', 'bob', 'pw'), ('approved', 'OTHER', 'olga', 'pw');
insert into user_group (s, c, e, d) values ('approved', 'ACME', 'bob', 'administrators'), ('approved', 'OTHER', 'olga', 'administrators');
insert into zz_table_init (sql0) values ('insert into zz_option (parameter, vvalue) values (''initialised'', ''y'')');
insert into access (s, c, tablename, permission) values ('approved', 'public', 'product_trade', 'read');
insert into store_stock (s, c, e, ddate, store, code, product, quantity, price) values
 ('approved', 'ACME', 'bob', '2024-01-05 00:00:00', 'north', 'a1', 'apple', 5, 2),
 ('approved', 'ACME', 'bob', '2024-02-10 00:00:00', 'north', 'b2', 'pear', 7, 3),
 ('approved', 'ACME', 'bob', '2024-03-15 00:00:00', 'south', 'a1', 'apple', 11, 2.5),
 ('approved', 'OTHER', 'olga', '2024-01-01 00:00:00', 'west', 'z9', 'plum', 100, 9);
insert into product_trade (s, c, e, ddate, p, quantity) values ('approved', 'public', 'visitor', '2024-01-01 00:00:00', 'shown', 1),
 ('approved', 'ACME', 'bob', '2024-01-01 00:00:00', 'hidden', 1);
insert into user_pwd (s, c, e, pwd) values ('approved', 'EDCO', 'ed', 'pw');
insert into user_group (s, c, e, d) values ('approved', 'EDCO', 'ed', 'administrators');
insert into user_pwd (s, c, e, pwd) values ('approved', 'MAKER', 'root', 'pw');
