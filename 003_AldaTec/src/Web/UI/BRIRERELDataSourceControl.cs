namespace AldaTec.Web.UI
{
    #region Using Directives

    using System.Web.UI;

    #endregion

    /// <summary>
    /// Represents base class for the set of SqlDataSource and ObjectDataSource controls provided by ASP.Net. Both of these classes
    /// will expose [SqlDbType] parameter for BRIRERELDataSourceSqlParameter and BRIRERELDataSourceTypeParameter parameter types for ObjectDataSource classes
    /// respectively. The SqlDbType parameter type cannot be directly casted to a .Net standard DbType parameter and, hence these additional types
    /// were introduced. This may actually change in the future release of ASP.Net platform and, eventually, these parameters can be deprecated
    /// and replaced by the original ones.
    /// </summary>
    public abstract class BRIRERELDataSourceControl : DataSourceControl
    {
        /// <summary>
        /// Empty constructor.
        /// </summary>
        protected BRIRERELDataSourceControl()
        {
        }
    }
}
