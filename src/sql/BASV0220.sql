-- [load_grdList]
select row_no, hin_cd, hin_nm, hacyu_su, tanka, kingaku, nonyu_ymd, hacyu_su - nyuka_su as hacyu_zan, biko1
from t_hacyu_m where den_no = @den_no::integer order by row_no
-- [load_header]
select h.den_no, h.syori_ymd, h.sir_cd, s.sir_nm, h.zeinuki_gaku, h.zei_gaku, h.zeikomi_gaku
from t_hacyu h left join m_sir s on s.sir_cd = h.sir_cd where h.den_no = @den_no::integer
