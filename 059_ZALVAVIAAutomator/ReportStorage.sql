-- Tables of the reporting database read and written by ZalvaviaDataReportStorage (PostgreSQL).
-- Apply once: psql "<connection>" -f 059_ZALVAVIAAutomator/ReportStorage.sql
CREATE TABLE IF NOT EXISTS report_context (
    job_id varchar(100) PRIMARY KEY,
    translation_context varchar(100),
    translation_revision integer NOT NULL,
    application text,
    sequence text,
    job_description text,
    report_description text,
    base_path text,
    report_path text,
    created_utc timestamp,
    runtime integer NOT NULL,
    profile text,
    user_id integer,
    result_ok_color varchar(50),
    report_structure text
);
CREATE TABLE IF NOT EXISTS report_finding_group (
    job_id varchar(100) NOT NULL REFERENCES report_context (job_id),
    id bigint NOT NULL,
    type integer NOT NULL,
    parent_id varchar(100),
    idx integer NOT NULL,
    finding_id varchar(100) NOT NULL,
    finding_name text,
    severity integer NOT NULL,
    completed boolean NOT NULL,
    show_in_summary boolean NOT NULL,
    PRIMARY KEY (job_id, id)
);
CREATE TABLE IF NOT EXISTS report_finding (
    job_id varchar(100) NOT NULL,
    id bigint NOT NULL,
    finding_group_id bigint NOT NULL,
    subject text,
    subject_code text,
    item_type text,
    item_id text,
    detail text,
    finding_count integer NOT NULL,
    PRIMARY KEY (job_id, id),
    FOREIGN KEY (job_id, finding_group_id) REFERENCES report_finding_group (job_id, id)
);
CREATE TABLE IF NOT EXISTS report_attribute_value (
    job_id varchar(100) NOT NULL REFERENCES report_context (job_id),
    attribute_key varchar(200) NOT NULL,
    attribute_index integer NOT NULL,
    attribute_value text,
    PRIMARY KEY (job_id, attribute_key, attribute_index)
);
CREATE TABLE IF NOT EXISTS report_severity (
    job_id varchar(100) NOT NULL REFERENCES report_context (job_id),
    severity_level integer NOT NULL,
    name text,
    color varchar(50),
    finding_count integer NOT NULL,
    PRIMARY KEY (job_id, severity_level)
);
CREATE TABLE IF NOT EXISTS report_translation (
    context varchar(100) NOT NULL,
    revision integer NOT NULL,
    i18n varchar(400) NOT NULL,
    sha256 varchar(100),
    en text, de text, fr text, ja text, zh text, pl text, ru text,
    PRIMARY KEY (context, revision, i18n)
);
