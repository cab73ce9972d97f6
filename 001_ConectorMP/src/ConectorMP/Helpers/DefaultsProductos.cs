/*
 * Supplies fixed Spanish texts for user messages as static read-only properties, each getter
 * returning the same literal on every read.
 */
namespace ConectorMP.Helpers
{
    public class DefaultsProductos
    {
        public  static string errorSizeResolution {
            get
            {
                // Asks for at least 1024 x 768 resolution and 100% scaling of text and other
                // elements.
                return "Para que la ventana del Conector Dramelin Connect y el Importador de productos se visualicen correctamente, es necesario ajustar la configuración de la pantalla, a una resolución mínima de 1024 x 768 y con el tamaño de textos, las aplicaciones y otros elementos al 100%.";
            } 
        }
        public static string titleWarning
        {
            get
            {
                return "Advertencia";
            }
        }
    }
}
