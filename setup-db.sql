-- The database and login that the sample's SQL scripts use (src/SimInst.xml): mysql -u root < setup-db.sql
CREATE DATABASE IF NOT EXISTS siminst;
CREATE USER IF NOT EXISTS 'siminst'@'localhost' IDENTIFIED BY 'siminst';
GRANT ALL ON siminst.* TO 'siminst'@'localhost';
