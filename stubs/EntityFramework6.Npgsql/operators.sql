-- Stand-in for EntityFramework6.Npgsql: EF writes 0 and 1 where it compares boolean columns.
CREATE FUNCTION int_eq_bool(integer, boolean) RETURNS boolean AS 'SELECT $1 = $2::integer' LANGUAGE sql IMMUTABLE;
CREATE FUNCTION bool_eq_int(boolean, integer) RETURNS boolean AS 'SELECT $1::integer = $2' LANGUAGE sql IMMUTABLE;
CREATE OPERATOR = (LEFTARG = integer, RIGHTARG = boolean, PROCEDURE = int_eq_bool, COMMUTATOR = =);
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, PROCEDURE = bool_eq_int, COMMUTATOR = =);
