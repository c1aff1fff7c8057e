-- A user database of HB 2.0 (a tablespace, e.g. home.mdb): the chart of accounts, the journal of
-- postings and the interest of deposits.
-- SQLite dialect, run by the Jet stand-in (stubs/OleDb); the declared types give Jet's types:
-- INTEGER Long (Int32), DOUBLE Double, TEXT Text (String), DATETIME Date/Time, BIT Yes/No (-1 is
-- True). Text compares case-insensitively, as in Jet (NOCASE).

-- name_ is the account code: '1' the national currency, '2.n' currencies, '3.n' deposits, '5' the
-- exchange of currencies, '6.n' debtors, '7.n' creditors, '20.n' expense types and '20.n.m' their
-- names, '30.n' profits. is_group is -1 for a group of accounts.
CREATE TABLE accounts (
    name_ TEXT(50) NOT NULL COLLATE NOCASE PRIMARY KEY,
    describe_ TEXT(255) COLLATE NOCASE,
    is_group BIT NOT NULL DEFAULT 0
);

-- One posting: sum_ moves from the credit account to the debit account; count_ is the quantity
-- of an expense, or the number that pairs the two legs of a currency operation of a day.
CREATE TABLE transactions_log (
    log_id INTEGER PRIMARY KEY AUTOINCREMENT,
    date_ DATETIME NOT NULL,
    debit TEXT(50) NOT NULL COLLATE NOCASE REFERENCES accounts (name_),
    credit TEXT(50) NOT NULL COLLATE NOCASE REFERENCES accounts (name_),
    sum_ DOUBLE,
    count_ DOUBLE
);

CREATE TABLE profits_of_deposits (
    log_id INTEGER PRIMARY KEY AUTOINCREMENT,
    deposit_id TEXT(50) NOT NULL COLLATE NOCASE REFERENCES accounts (name_),
    currency_id TEXT(50) NOT NULL COLLATE NOCASE REFERENCES accounts (name_),
    date_ DATETIME NOT NULL,
    sum_ DOUBLE
);

CREATE INDEX transactions_log_date ON transactions_log (date_);

INSERT INTO accounts (name_, describe_, is_group) VALUES ('1', 'Рубль', 0);
INSERT INTO accounts (name_, describe_, is_group) VALUES ('2', 'Валюта', -1);
INSERT INTO accounts (name_, describe_, is_group) VALUES ('3', 'Депозиты', -1);
INSERT INTO accounts (name_, describe_, is_group) VALUES ('5', 'Обмен валюты', 0);
INSERT INTO accounts (name_, describe_, is_group) VALUES ('6', 'Дебиторская задолженность', -1);
INSERT INTO accounts (name_, describe_, is_group) VALUES ('7', 'Кредиторская задолженность', -1);
INSERT INTO accounts (name_, describe_, is_group) VALUES ('20', 'Расходы', -1);
INSERT INTO accounts (name_, describe_, is_group) VALUES ('30', 'Доходы', -1);
