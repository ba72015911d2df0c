-- Schema and seed of the purchase-order remaining list. Dates are yyyyMMdd strings.
create table m_code (kbn varchar(2), cd varchar(20), han_name varchar(60), koumoku1 varchar(60),
    koumoku2 varchar(60), koumoku3 varchar(60), koumoku4 varchar(60), koumoku5 varchar(60), koumoku6 varchar(60),
    koumoku7 varchar(60), koumoku8 varchar(60), koumoku9 varchar(60), koumoku10 varchar(60), primary key (kbn, cd));
create table m_user (user_cd varchar(10) primary key, user_nm varchar(40), eig_cd varchar(4));
create table m_auth (user_cd varchar(10), auth_id varchar(20), primary key (user_cd, auth_id));
create table m_sir (sir_cd varchar(10) primary key, sir_nm varchar(60));
create table m_hin (hin_cd varchar(20) primary key, hin_nm varchar(60), jan_cd varchar(13), tani varchar(10), cat_cd varchar(10));
create table m_tok (tok_cd varchar(10) primary key, tok_nm varchar(60));
create table m_message (msg_id varchar(20) primary key, msg_text varchar(200), buttons varchar(10));
create sequence den_no_seq start 1001;
create table t_hacyu (den_no integer primary key, syori_ymd varchar(8), sir_cd varchar(10), eig_cd varchar(4),
    tok_cd varchar(10), jucyu_no varchar(10), soko_cd varchar(4), print_ymd varchar(8), syubetsu varchar(10),
    zeinuki_gaku integer, kazei_gaku integer, zei_gaku integer, zeikomi_gaku integer);
create table t_hacyu_m (den_no integer references t_hacyu, row_no integer, hin_cd varchar(20), hin_nm varchar(60),
    hacyu_su integer, nyuka_su integer default 0, tanka numeric(12, 2), kingaku integer, nonyu_ymd varchar(8),
    ans_nonyu_ymd varchar(8), prc_sts varchar(10), biko1 varchar(100), biko2 varchar(100), meisai_biko varchar(100),
    primary key (den_no, row_no));
create table w_import_h (sir_cd varchar(10), eig_cd varchar(4), syori_ymd varchar(8), zeinuki_gaku integer);
create table w_import_m (row_no integer, hin_cd varchar(20), hin_nm varchar(60), hacyu_su integer, tanka numeric(12, 2),
    kingaku integer, nonyu_ymd varchar(8));

insert into m_code (kbn, cd, han_name, koumoku2) values
    ('99', 'sir-eig', '1', null), ('99', 'pcmb-0440', '1', null), ('99', 'juha-sync', '0', null),
    ('99', 'sir-kb-ymd', '1', null), ('99', 'sir-prtmng', '1', null), ('99', 'repo-v0440', '1', null),
    ('99', 'imp-v0440', '1', null), ('99', 'exp-v0440', '1', null), ('99', 'iken-v0440', '1', null),
    ('99', 'av-sir-mod', '0', null), ('99', 'sir-bun', '1', null), ('99', 'ttan-v0440', '1', null),
    ('99', 'seisan-ju', '0', null), ('99', 'sir-tn-dec', '2', null), ('99', 'hin-jan', '1', null),
    ('99', 'njan-v0440', '0', null), ('99', 'prc-v0440', '1', null), ('99', 'hcd-v0440', '1', '100'),
    ('99', 'nmbk-v0440', '0', null), ('99', 'vbk2-v0440', '1', '80'), ('99', 'prtd-v0440', '1', null),
    ('99', 'dken-v0440', '1', null), ('99', 'zei-rate', '10', null),
    ('31', 'A', '食品', null), ('31', 'B', '雑貨', null);
insert into m_code (kbn, cd, han_name, koumoku1, koumoku2, koumoku6) values
    ('92', 'BASV0440.S', '倉庫制限', null, null, 'S1'), ('92', 'HACYU01', '発注書', null, null, null),
    ('92', 'HACYU02', '発注控', null, null, null), ('16', '01', '本社購買部', 'HACYU01', 'HACYU02:控え', '0');
insert into m_user values ('U001', '山田 太郎', 'E1');
insert into m_auth values ('U001', 'BASV0440.S');
insert into m_sir values ('S001', '東京食品株式会社'), ('S002', '大阪雑貨商事'), ('S003', '東京文具');
insert into m_hin values ('H001', '緑茶 500ml', '4901234567894', '本', 'A'), ('H002', '紙コップ', '4909876543210', '袋', 'B'),
    ('H003', 'ボールペン', '4901111111116', '本', 'B');
insert into m_tok values ('T001', '丸の内商店'), ('T002', '梅田マート');
insert into m_message values
    ('HMSVCOMN_01', '取り込みました。', 'OK'), ('HMSVCOMN_02', '必須項目を入力してください。', 'OK'),
    ('HMSVCOMN_05', '該当するデータがありません。', 'OK'), ('HMSVCOMN_11', '出力します。よろしいですか？', 'OKCancel'),
    ('HMSVCOMN_12', '出力しました。', 'OK'), ('HMSVCOMN_17', '行が選択されていません。', 'OK'),
    ('HMSVCOMN_23', '{0}行目でエラーが発生しました。', 'OK'),
    ('BASV0440_01', '印刷済みを解除します。よろしいですか？', 'OKCancel');
insert into t_hacyu values
    (1, '20261201', 'S001', 'E1', 'T001', 'J01', 'S1', null, '通常', 5000, 5000, 500, 5500),
    (2, '20261205', 'S002', 'E1', 'T002', 'J02', 'S1', '20261206', '通常', 3000, 3000, 300, 3300),
    (3, '20261210', 'S003', 'E1', null, null, 'S1', null, '通常', 1200, 1200, 120, 1320);
insert into t_hacyu_m values
    (1, 1, 'H001', '緑茶 500ml', 20, 5, 150, 3000, '20200101', '20200105', '未', '至急', '冷蔵', null),
    (1, 2, 'H002', '紙コップ', 10, 10, 200, 2000, '20200101', null, '済', null, null, null),
    (2, 1, 'H002', '紙コップ', 15, 0, 200, 3000, '20991231', null, '未', null, null, '箱で'),
    (3, 1, 'H003', 'ボールペン', 12, 0, 100, 1200, '20991231', null, '未', null, null, null);
