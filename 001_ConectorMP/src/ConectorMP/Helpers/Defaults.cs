namespace ConectorMP.Helpers
{
    public class Defaults
    {
        /// <summary>
        /// App credentials that GetSettingFenreto posts to authorizations-external.
        /// </summary>
        public static string userName
        {
            get
            {
                return "<APP_USERNAME>";
            }
        }
        public static string password
        {
            get
            {
                return "<APP_PASSWORD>";
            }
        }
        /// <summary>
        /// The store's CountryId for México.
        /// </summary>
        public static int countryMexico
        {
            get
            {
                return 52;
            }
        }
        public static string errorConfigurationMoneda
        {
            get
            {
                return "La orden está en moneda extranjera y el conector no está configurado para procesarla. Active MonedaExtranjera en el archivo Parametros.json.";
            }
        }
    }
}
