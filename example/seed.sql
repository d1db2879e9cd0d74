use eshop
create table stub_procs (name text primary key, body text);
create table vjcate (vtshop text, vtcate text);
insert into vjcate values ('CID02', 'SHOES,BAGS,SHOES,HATS');
create table vjnominate (vnshop text, vnstyl text);
insert into vjnominate values ('CID02', 'ABCDEFGH'), ('CID02', 'IJKLMNOP');
create table ussetting (ususer text, usprog text, usprop text, usvalu text);
insert into ussetting values ('amy', 'buying', ' channel ', 'CID02'), ('amy', 'buying', 'weeks', '8');
create table vjprmh (phshop text, phtxnt text);
insert into vjprmh values ('CID02', 'P0001');
insert into stub_procs values
 ('es_vj_genNominate_loadCateByShop', 'select vtcate from vjcate where vtshop = @p1'),
 ('es_vj_genNominate_autoGen', 'select count(*) || '' styles generated for '' || @p1 from vjnominate where vnshop = @p1'),
 ('eo_setting_GetSetting', 'select usprop, usvalu from ussetting where ususer = @p1 and usprog = @p2'),
 ('es_vj_GenPromotionID', 'insert into vjprmh select @p1, printf(''P%04d'', count(*) + 1) from vjprmh where phshop = @p1; select max(phtxnt) as phtxnt from vjprmh where phshop = @p1');
