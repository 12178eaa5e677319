/*
 * Maps ConfiguracoesProduto to a table named by convention, keyed by Id, holding YouTube API
 * client credentials, a refresh token and an application name.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class ConfiguracoesProdutoMap : ClassMap<ConfiguracoesProduto>
    {
        public ConfiguracoesProdutoMap()
        {
            Id(x => x.Id).Column("Id").Not.Nullable();
            // All four YouTube columns are nullable, so a settings row can exist without them.
            Map(x => x.YoutubeClientId).Column("YoutubeClientId").Nullable();
            Map(x => x.YoutubeClientSecret).Column("YoutubeClientSecret").Nullable();
            Map(x => x.YoutubeRefreshToken).Column("YoutubeRefreshToken").Nullable();
            Map(x => x.YoutubeClientApplicationName).Column("YoutubeClientApplicationName").Nullable();
            
        }
    }
}
