-- The tables that SqlWebDAVEngine reads and writes.
create table resource (
	pathid nvarchar(450) not null primary key,
	parentpathid nvarchar(450) null,
	isfolder bit not null,
	name nvarchar(255) not null,
	created datetime not null,
	modified datetime not null
);

create table resourcecontent (
	pathid nvarchar(450) not null primary key,
	content image not null,
	contenttype nvarchar(255) not null
);

create table resourceproperty (
	pathid nvarchar(450) not null,
	name nvarchar(255) not null,
	namespace nvarchar(255) not null,
	value ntext null
);

create table resourcelock (
	pathid nvarchar(450) not null,
	token nvarchar(255) not null,
	owner ntext not null,
	timeout int not null,
	deep bit not null,
	exclusive bit not null,
	expires datetime not null
);
