-- QuadaRel schema for MariaDB/MySQL: the tables and columns the Core services name.
CREATE TABLE Member (
    acct_id        BIGINT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    acct_code      VARCHAR(50),
    acct_lastname  VARCHAR(100),
    acct_firstname VARCHAR(100),
    acct_active    TINYINT(1) NOT NULL DEFAULT 1,
    acct_mail      VARCHAR(255),
    acct_vfacct    VARCHAR(50)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Taxes (
    sales_taxid   INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    sales_percent INT NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Article (
    itm_id          BIGINT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    itm_code        VARCHAR(50),
    itm_description VARCHAR(255),
    itm_salesprice  DECIMAL(10,2),
    itm_extprice    DECIMAL(10,2),
    itm_tax         INT
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Vendor (
    vnd_id   BIGINT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    vnd_code VARCHAR(50),
    vnd_name VARCHAR(255),
    vnd_info VARCHAR(1000)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Account (
    k_acct    VARCHAR(20) NOT NULL PRIMARY KEY,
    k_desc    VARCHAR(255),
    k_taxAcct VARCHAR(20)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE Bookings (
    buch_id       BIGINT UNSIGNED NOT NULL AUTO_INCREMENT PRIMARY KEY,
    buch_trdate   DATETIME,
    buch_rcdate   DATETIME,
    buch_item     BIGINT UNSIGNED,
    buch_type     VARCHAR(20),
    buch_paid     TINYINT(1) NOT NULL DEFAULT 0,
    buch_member   BIGINT UNSIGNED,
    buch_vendor   BIGINT UNSIGNED,
    buch_accountD VARCHAR(20),
    buch_accountC VARCHAR(20),
    buch_nettpr   DECIMAL(10,2),
    buch_nettprg  DECIMAL(10,2),
    buch_brutprg  DECIMAL(10,2),
    buch_vat      INT,
    buch_qty      INT,
    buch_text     VARCHAR(1000),
    buch_export   DATETIME,
    buch_pdf      DATETIME,
    buch_relatedB BIGINT UNSIGNED,
    FOREIGN KEY (buch_member) REFERENCES Member (acct_id),
    FOREIGN KEY (buch_item) REFERENCES Article (itm_id),
    FOREIGN KEY (buch_vendor) REFERENCES Vendor (vnd_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

INSERT INTO Taxes (sales_taxid, sales_percent) VALUES (1, 0), (2, 7), (3, 19);
