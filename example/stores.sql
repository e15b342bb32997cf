-- The stores database: two tables with a primary key, an index and constraints, a view, two
-- functions and a procedure, and the catalog rows that describe them.
create table customer (
    customer_num integer primary key,
    fname char(15),
    lname char(15),
    company char(20),
    phone char(18)
);

create table orders (
    order_num integer primary key,
    order_date date,
    customer_num integer not null references customer (customer_num),
    ship_charge decimal(6,2) check (ship_charge >= 0)
);

create index ix_cust_name on customer (lname, fname);

create view custview (firstname, lastname, company) as
    select fname, lname, company from customer where customer_num > 101;

insert into customer values (101, 'Ludwig', 'Pauli', 'All Sports Supplies', '408-789-8075');
insert into customer values (102, 'Carole', 'Sadler', 'Sports Spot', '415-822-1289');
insert into customer values (103, 'Philip', 'Currie', 'Phil''s Sports', '415-328-4543');
insert into orders values (1001, '2026-05-20', 101, 10.40);
insert into orders values (1002, '2026-05-21', 102, 15.30);
insert into orders values (1003, '2026-05-22', 101, 10.80);

insert into systables values
    ('customer', 'informix', 100, 'T'),
    ('orders', 'informix', 101, 'T'),
    ('custview', 'informix', 102, 'V');

-- coltype: 0 char, 2 integer, 5 decimal, 7 date, plus 256 when not null; the collength of a
-- decimal is precision * 256 + scale.
insert into syscolumns (colname, tabid, colno, coltype, collength) values
    ('customer_num', 100, 1, 258, 4),
    ('fname', 100, 2, 0, 15),
    ('lname', 100, 3, 0, 15),
    ('company', 100, 4, 0, 20),
    ('phone', 100, 5, 0, 18),
    ('order_num', 101, 1, 258, 4),
    ('order_date', 101, 2, 7, 4),
    ('customer_num', 101, 3, 258, 4),
    ('ship_charge', 101, 4, 5, 1538),
    ('firstname', 102, 1, 0, 15),
    ('lastname', 102, 2, 0, 15),
    ('company', 102, 3, 0, 20);

insert into sysindexes (idxname, owner, tabid, idxtype, nunique, part1, part2) values
    (' 100_1', 'informix', 100, 'U', 3, 1, 0),
    ('ix_cust_name', 'informix', 100, 'D', 3, 3, 2),
    (' 101_2', 'informix', 101, 'U', 3, 1, 0),
    (' 101_3', 'informix', 101, 'D', 2, 3, 0);

insert into sysconstraints values
    ('u100_1', 'informix', 100, 'P', ' 100_1'),
    ('u101_2', 'informix', 101, 'P', ' 101_2'),
    ('r101_3', 'informix', 101, 'R', ' 101_3'),
    ('c101_4', 'informix', 101, 'C', null);

insert into sysviews values
    (102, 0, 'create view "informix".custview (firstname,lastname,company) as '),
    (102, 1, 'select x0.fname ,x0.lname ,x0.company from "informix".customer x0 where (x0.customer_num > 101 )');

insert into sysroutinelangs values (1, 'C'), (2, 'SPL'), (3, 'Java');

insert into sysprocedures values
    ('order_total', 'informix', 1, 'O', 3, 'f', null, null, 'I', 2, 'integer,smallint,decimal'),
    ('ship_info', 'informix', 2, 'O', 3, 'f', 'ship_info_v1', null, 'I', 2, 'integer,datetime,byte'),
    ('add_customer', 'informix', 3, 'O', 2, 't', null, null, 'I', 2, 'char,char');

-- datakey: T the routine's text, R its return types, D its documentation.
insert into sysprocbody values
    (1, 'T', 1, 'create function informix.order_total(p_order integer, OUT p_count smallint, INOUT p_rate decimal(5,2))
    returning decimal(12,2) as total, char(10) as status;
    define v_total decimal(12,2);
'),
    (1, 'T', 2, '    select sum(ship_charge), count(*) into v_total, p_count from orders where order_num = p_order;
    return v_total * p_rate, ''OK'';
end function;'),
    (1, 'R', 1, 'decimal,char'),
    (1, 'D', 1, 'Ship charge of an order, at a rate'),
    (2, 'T', 1, 'create function informix.ship_info(p_order integer, p_when datetime year to fraction(3), p_label references byte)
    returning date, datetime year to fraction(5);
    return today, current year to fraction(5);
end function;'),
    (2, 'R', 1, 'date,datetime'),
    (3, 'T', 1, 'create procedure informix.add_customer(p_fname char(15), p_lname char(15));
    insert into customer (fname, lname) values (p_fname, p_lname);
end procedure;');

insert into sysprocauth values
    ('informix', 'public', 1, 'e'),
    ('informix', 'public', 2, 'e'),
    ('informix', 'public', 3, 'e');
