-- [load_grdList]
select h.den_no, m.row_no, s.sir_nm, t.tok_nm, m.hin_cd, m.hin_nm, i.jan_cd, i.tani, m.tanka, m.tanka as tankaf2,
    m.hacyu_su, m.kingaku, m.nonyu_ymd, m.ans_nonyu_ymd, m.hacyu_su - m.nyuka_su as hacyu_zan, m.prc_sts,
    h.print_ymd, m.biko1, m.biko2, m.meisai_biko, h.syori_ymd, h.syubetsu
from t_hacyu h join t_hacyu_m m on m.den_no = h.den_no
    left join m_sir s on s.sir_cd = h.sir_cd left join m_tok t on t.tok_cd = h.tok_cd left join m_hin i on i.hin_cd = m.hin_cd
where (@eig_cd::text = '' or h.eig_cd = @eig_cd) and (@sir_cd::text = '' or h.sir_cd = @sir_cd)
    and (@sir_nm::text = '' or s.sir_nm like '%' || @sir_nm || '%') and (@hin_cd::text = '' or m.hin_cd = @hin_cd)
    and (@tok_cd::text = '' or h.tok_cd = @tok_cd) and (@cat_cd::text = '' or i.cat_cd = @cat_cd)
    and (@jucyu_no::text = '' or h.jucyu_no = @jucyu_no) and (@prc_sts::text = '' or m.prc_sts = @prc_sts)
    and (@nouki::text = '' or case when @sir_kb_ymd::text = '1' then coalesce(m.ans_nonyu_ymd, m.nonyu_ymd) else m.nonyu_ymd end <= @nouki)
    and (@biko1::text = '' or m.biko1 like '%' || @biko1 || '%') and (@zan_flg::text = '' or m.hacyu_su - m.nyuka_su > 0)
    and (@scat_limit::text = '' or h.soko_cd = @scat_limit)
order by h.den_no, m.row_no
-- [insertDetailWork_type2]
insert into w_import_m (row_no, hin_cd, hin_nm, hacyu_su, tanka, kingaku, nonyu_ymd)
values (@row_no::integer + 1, @hin_cd, @hin_nm, nullif(@hacyu_su::text, '')::integer, @tanka::numeric, nullif(@kingaku::text, '')::integer,
    @nyuka_yotei_ymd)
-- [insertHeaderWork_type2]
insert into w_import_h (sir_cd, eig_cd, syori_ymd, zeinuki_gaku) values (@sir_cd, @login_eig_cd, @syori_ymd, @zeinuki_gaku::integer)
-- [commitWork]
insert into t_hacyu (den_no, syori_ymd, sir_cd, eig_cd, soko_cd, syubetsu, zeinuki_gaku)
select nextval('den_no_seq'), syori_ymd, sir_cd, eig_cd, nullif(@scat_limit::text, ''), '取込', zeinuki_gaku from w_import_h;
insert into t_hacyu_m (den_no, row_no, hin_cd, hin_nm, hacyu_su, tanka, kingaku, nonyu_ymd)
select currval('den_no_seq'), row_no, hin_cd, hin_nm, hacyu_su, tanka, kingaku, nonyu_ymd from w_import_m
-- [getNewDenNo]
select currval('den_no_seq') as new_den
-- [updKingaku]
update t_hacyu set zeinuki_gaku = (select sum(kingaku) from t_hacyu_m where den_no = @hacyu_no::integer) where den_no = @hacyu_no::integer
-- [updWorkKazei]
update t_hacyu set kazei_gaku = zeinuki_gaku where den_no = @hacyu_no::integer
-- [updWorkZei]
update t_hacyu set zei_gaku = floor(kazei_gaku * (select han_name::numeric from m_code where kbn = '99' and cd = 'zei-rate') / 100)
where den_no = @hacyu_no::integer
-- [updWorkZeikomi]
update t_hacyu set zeikomi_gaku = zeinuki_gaku + zei_gaku where den_no = @hacyu_no::integer
-- [deleteImportWork]
delete from w_import_m;
delete from w_import_h
-- [updatePrint]
update t_hacyu set print_ymd = to_char(current_date, 'YYYYMMDD') where den_no = @w_den_no::integer
-- [clearPrint]
update t_hacyu set print_ymd = null where den_no = @w_den_no::integer
