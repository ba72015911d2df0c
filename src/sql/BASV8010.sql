-- [load_grdList]
select hin_cd, hin_nm from m_hin where hin_nm like '%' || @hin_nm::text || '%' order by hin_cd
