namespace welrobex.Common.Data
{
    public partial interface IMainDataLayer
    {

    }
}
