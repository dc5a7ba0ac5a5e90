using System.Web;

namespace NormeRia.Clases
{
    public class Clase_ValidaSesion
    {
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
    }
}
