-- ProcessadorDoERP's tables on MariaDB. setup.sh loads it; loading it again keeps the rows.
CREATE TABLE IF NOT EXISTS Engines (
    identificacao varchar(100) NOT NULL,
    codigoloja varchar(20) NOT NULL,
    sleep int NOT NULL DEFAULT 1000,
    LogarSQLs char(1) NOT NULL DEFAULT 'N',
    ativo char(1) NOT NULL DEFAULT 'N',
    localping char(1) NOT NULL DEFAULT 'S',
    globalPing char(1) NOT NULL DEFAULT 'S',
    ultimoPing datetime NULL,
    status int NULL,
    UltimoErro text NULL,
    ultimo_codigo int NULL,
    data_ultimo_recebimento datetime NULL,
    PRIMARY KEY (identificacao, codigoloja)
);
INSERT IGNORE INTO Engines (identificacao, codigoloja, sleep, ativo) VALUES ('Servico.ProcessadorDoERP', '0', 1000, 'S');

CREATE TABLE IF NOT EXISTS pinger (
    identificacao varchar(100) NOT NULL,
    codigoloja varchar(20) NOT NULL,
    data_inicio datetime NULL,
    data_fim datetime NULL,
    data_ultimo_envio datetime NULL,
    PRIMARY KEY (identificacao, codigoloja)
);

CREATE TABLE IF NOT EXISTS log_console (
    codigo int AUTO_INCREMENT PRIMARY KEY,
    codigoLogTransacao int,
    data datetime,
    servico int,
    tipo int,
    texto text,
    cor varchar(7),
    evento int NULL,
    tabela varchar(100),
    codigoglobal varchar(100),
    identificacao varchar(100),
    ocorrencia datetime NULL,
    transaction_guid varchar(100)
);

CREATE TABLE IF NOT EXISTS operacoes (
    codigo int AUTO_INCREMENT PRIMARY KEY,
    conteudo text,
    `partition` int NOT NULL DEFAULT 0,
    iniciado char(1) NOT NULL DEFAULT 'N',
    finalizado char(1) NOT NULL DEFAULT 'N',
    assincrono char(1) NOT NULL DEFAULT 'N'
);

CREATE TABLE IF NOT EXISTS lojas (
    codigo varchar(20) PRIMARY KEY,
    codigoglobal varchar(100)
);

CREATE TABLE IF NOT EXISTS appconfigs (
    nome varchar(100) PRIMARY KEY,
    valor varchar(255)
);

-- Takes the pending asynchronous operations and marks them started and finished.
DELIMITER ;;
CREATE OR REPLACE PROCEDURE IS_Processar_Assincrono()
BEGIN
    UPDATE operacoes SET iniciado = 'S', finalizado = 'S'
     WHERE iniciado = 'N' AND finalizado = 'N' AND assincrono = 'S';
END;;
DELIMITER ;
