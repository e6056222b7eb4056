using System.Runtime.InteropServices;
using Veldabex.BizObjects.Mapper.DTO;
using Veldabex.BizObjects.Model.AdminTool.ContentManagement;
using Veldabex.Core;
using Veldabex.Core.DTO;

namespace Veldabex.BizObjects.Helper
{
    /// <summary>
    /// Extension forms of the DTO mappers.
    /// </summary>
    [ComVisible(true)]
    public static class MapperExtensions
    {
        /// <summary>
        /// Maps the topic area DTO onto <paramref name="model"/> (a new model if null), see <see cref="TopicAreaMapper.MapDtoToView"/>.
        /// </summary>
        public static Result<TopicAreaModel> MapDtoToView(this TopicArea dto, TopicAreaModel model = null)
        {
            return TopicAreaMapper.MapDtoToView(dto, model);
        }
    }
}
