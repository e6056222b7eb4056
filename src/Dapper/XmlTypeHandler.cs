using System.Data;

namespace Dapper
{
    // base-class for simple custom mappings to and from XmlDocument and XDocument
    internal abstract class XmlTypeHandler<T> : SqlMapper.StringTypeHandler<T>
    {
        public override void SetValue(IDbDataParameter parameter, T value)
        {
            base.SetValue(parameter, value);
            // Set after the base call, so the parameter ends up as Xml whatever the base call left
            // in DbType.
            parameter.DbType = DbType.Xml;
        }
    }

}
