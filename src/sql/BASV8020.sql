-- [load_grdList]
select tok_cd, tok_nm from m_tok where tok_nm like '%' || @tok_nm::text || '%' order by tok_cd
