/*
 * Checks a user's session and page permissions: SessionActiva only inspects its two arguments,
 * while TieneOpcion opens its own connection, counts matching permisos rows and closes the
 * connection in a finally block.
 */
using System;
using System.Web;
using MySql.Data.MySqlClient;

namespace NormeRia.Clases
{
    public class Clase_ValidaSesion
    {
        /// <summary>
        /// Returns 1 when both values are non-empty and 0 otherwise; for example ("U1", "") gives
        /// 0.
        /// </summary>
        public int SessionActiva(string ssusuario, string ssempresa)
        {
            int codigo = 1;

            //VALIDACIONES POSIBLES
            //SS_USUARIO_CODIGO, SS_EMPRESA_CODIGO

            if (ssusuario == null || ssusuario == "")
            {
                codigo = 0;
            }
            else if (ssempresa == null || ssempresa == "")
            {
                codigo = 0;
            }

            return codigo;
        }

        //EL USUARIO TIENE LA OPCION (PERMISOS) DE LA PAGINA
        public bool TieneOpcion(string ssusuario, string opcion)
        {
            Clase_Conexion conexion = new Clase_Conexion();
            try
            {
                conexion.conectar();
                MySqlCommand cmd = new MySqlCommand("SELECT COUNT(*) FROM permisos WHERE usuario=@usuario AND opcion=@opcion", conexion.con);
                cmd.Parameters.Add(new MySqlParameter("@usuario", ssusuario));
                cmd.Parameters.Add(new MySqlParameter("@opcion", opcion));
                // COUNT(*) always yields one row, so duplicate grants still just count as true.
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
            finally
            {
                conexion.cerrar();
            }
        }
    }
}
