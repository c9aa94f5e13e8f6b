-- 本地库iris_local与服务器库iris_server共用的表
CREATE TABLE IF NOT EXISTS person (
    person_id VARCHAR(32) NOT NULL PRIMARY KEY,
    name VARCHAR(64),
    iris_code TEXT
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS permission (
    person_id VARCHAR(32) NOT NULL PRIMARY KEY
) DEFAULT CHARSET = utf8mb4;
