namespace QuataRex.AuthServer.REST
{
    /// <summary>
    /// The reply the site answers with: the request type, an error message and an error code (0 when good).
    /// </summary>
    public class server_response
    {
        public string type { get; set; }
        public string errorMessage { get; set; }
        public short errorCode { get; set; }

        public server_response(string type, string errorMessage, short errorCode)
        {
            this.type = type;
            this.errorMessage = errorMessage;
            this.errorCode = errorCode;
        }
    }
}
