create table LicenseKey (
    Code nvarchar(256) not null primary key,
    Type int not null,
    RegistDate datetime,
    Enabled bit not null
);

create table LicensedUser (
    LicenseKeyCode nvarchar(256) not null,
    DomainName nvarchar(256) not null,
    UserName nvarchar(256) not null,
    ComputerName nvarchar(256),
    LastDate datetime,
    primary key (LicenseKeyCode, DomainName, UserName)
);
