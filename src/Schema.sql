-- DALRAFEN 自己的表：缓存表和强类型 DataSet 用到的表（最简单可用的结构）
-- 缓存表 vjcach：SystemFunction.SaveCacheTable 按 caindx 存一批行，列 ca1..caN 按需要自动添加
create table vjcach (caindx int not null, carown int not null, primary key (caindx, carown));
-- 缓存号计数器 vjcseq：只有一行，SaveCacheTable 在同一事务里加一再读出，空表也占一个号
create table vjcseq (csindx int not null);
insert into vjcseq values (0);
-- VJChangePrice 变价单
create table vjchph (chshop nvarchar(10) not null, chtxnt nvarchar(20) not null, chremk nvarchar(200), chuser nvarchar(20), chfdat datetime, chtdat datetime, primary key (chshop, chtxnt));
create table vjchpd (cdshop nvarchar(10) not null, cdtxnt nvarchar(20) not null, cdskun nvarchar(30) not null, cdscpr decimal(18,2), cdcomi decimal(18,2), primary key (cdshop, cdtxnt, cdskun));
-- VJPromotion 推广单
create table vjprmh (phshop nvarchar(10) not null, phtxnt nvarchar(20) not null, phfrdt datetime, phtodt datetime, phremk nvarchar(200), phstat int, primary key (phshop, phtxnt));
create table vjprmd (pdshop nvarchar(10) not null, pdtxnt nvarchar(20) not null, pdskun nvarchar(30) not null, pdprch decimal(18,2), pdsqty int, pdpamt decimal(18,2), primary key (pdshop, pdtxnt, pdskun));
create table vjpsta (psiden int not null, psdesc nvarchar(50), primary key (psiden));
-- VJPick 执货单
create table vjpikh (phshop nvarchar(10) not null, phtxnt nvarchar(20) not null, phdate datetime, phtran nvarchar(50), phcont nvarchar(50), phcart int, phordn nvarchar(50), phremk nvarchar(200), phstat int, phrdat datetime, primary key (phshop, phtxnt));
create table vjpikd (pdshop nvarchar(10) not null, pdtxnt nvarchar(20) not null, phxfih nvarchar(20) not null, phocar nvarchar(20) not null, phcart nvarchar(20), primary key (pdshop, pdtxnt, phxfih, phocar));
create table vjstat (psiden int not null, psdesc nvarchar(50), primary key (psiden));
-- VJRepl 补货单
create table vjreph (vhshop nvarchar(10) not null, vhtxnt nvarchar(20) not null, primary key (vhshop, vhtxnt));
create table vjrepl (vlshop nvarchar(10) not null, vltxnt nvarchar(20) not null, vltshp nvarchar(10) not null, vlskun nvarchar(30) not null, vlquty int, vlnews nvarchar(50), vlproc nvarchar(1) default 'N', primary key (vlshop, vltxnt, vltshp, vlskun));
-- VJSkun / VJLsku SKU 对照
create table vjskun (vjjsku nvarchar(50) not null, vjname nvarchar(100), vjgsku nvarchar(30), vjshop nvarchar(10), primary key (vjjsku));
create table vjlsku (vlshop nvarchar(10) not null, vlgsku nvarchar(30) not null, vljsku nvarchar(50), vlname nvarchar(100), vljean nvarchar(30), primary key (vlshop, vlgsku));
-- ReturnTxntDS 退货订单
create table vjrtnh (rhshop nvarchar(10) not null, rhtxnt nvarchar(20) not null, rhcdat datetime, rhstat nvarchar(1), rhtype nvarchar(2), rhuser nvarchar(20), primary key (rhshop, rhtxnt));
create table vjrtnd (rdshop nvarchar(10) not null, rdtxnt nvarchar(20) not null, rdskun nvarchar(30) not null, rdtype nvarchar(2) not null, rdquty int, rdinvy nvarchar(1), primary key (rdshop, rdtxnt, rdskun, rdtype));
create table vjrpkn (rpshop nvarchar(10) not null, rprtxt nvarchar(20) not null, rppikn nvarchar(20) not null, primary key (rpshop, rprtxt, rppikn));
create table vjreturn (rtshop nvarchar(10) not null, rttxnt nvarchar(20) not null, rtskun nvarchar(30) not null, rtquty int, primary key (rtshop, rttxnt, rtskun));
