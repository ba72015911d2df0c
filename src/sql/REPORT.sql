-- [HACYU01]
select m.row_no as "行", m.hin_cd as "品目コード", m.hin_nm as "品名", m.hacyu_su as "数量", m.tanka as "単価",
    m.kingaku as "金額", m.nonyu_ymd as "希望納期", s.sir_nm as "仕入先"
from t_hacyu h join t_hacyu_m m on m.den_no = h.den_no left join m_sir s on s.sir_cd = h.sir_cd
where h.den_no = @p2::integer order by m.row_no
-- [HACYU02]
select m.row_no as "行", m.hin_cd as "品目コード", m.hin_nm as "品名", m.hacyu_su as "数量", m.nonyu_ymd as "希望納期"
from t_hacyu_m m where m.den_no = @p2::integer order by m.row_no
