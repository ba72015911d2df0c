-- [load_grdList]
select sir_cd, sir_nm from m_sir where sir_nm like '%' || @sir_nm::text || '%' order by sir_cd
