-- MonitorDeImpressao's tables on PostgreSQL. setup.sh loads it; loading it again keeps the rows.
CREATE TABLE IF NOT EXISTS impressao_fila_generica (
    codigo serial PRIMARY KEY,
    conteudo text,
    tipoDeConteudo varchar(20),
    metodoDeAcesso integer,
    destino varchar(255),
    driver integer,
    comandosIniciais text,
    comandosFinais text,
    serial varchar(50),
    partition integer NOT NULL DEFAULT 0,
    finalizado char(1) NOT NULL DEFAULT 'N',
    dataFinalizado timestamp,
    erro text
);

CREATE TABLE IF NOT EXISTS pinger (
    identificacao varchar(100) PRIMARY KEY,
    version varchar(50),
    ultimoPing timestamp
);
INSERT INTO pinger (identificacao) VALUES ('Servico.MonitorImpressao.001') ON CONFLICT DO NOTHING;

CREATE TABLE IF NOT EXISTS log_console (
    codigo serial PRIMARY KEY,
    codigoLogTransacao integer,
    data timestamp,
    servico integer,
    tipo integer,
    texto text
);

CREATE TABLE IF NOT EXISTS Engines (
    identificacao varchar(100) PRIMARY KEY,
    ultimoPing timestamp,
    status integer
);
INSERT INTO Engines (identificacao) VALUES ('Servico.Impressao') ON CONFLICT DO NOTHING;

CREATE TABLE IF NOT EXISTS notificacoes (
    codigo serial PRIMARY KEY,
    data timestamp NOT NULL DEFAULT now(),
    mensagem text,
    serial varchar(50)
);

-- The second and third arguments are not used.
CREATE OR REPLACE PROCEDURE IS_Notificar(mensagem text, argumento2 text, argumento3 text, serial text)
LANGUAGE sql AS $$
    INSERT INTO notificacoes (mensagem, serial) VALUES ($1, $4)
$$;
