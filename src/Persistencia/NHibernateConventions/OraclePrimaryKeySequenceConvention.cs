using FluentNHibernate.Conventions;
using FluentNHibernate.Conventions.Instances;

namespace br.ixvanor.produto.servicos.Persistencia.NHibernateConventions
{
    /// <summary>
    /// Fluent NHibernate convention to setup primary key information for Oracle.
    /// </summary>
    public class OraclePrimaryKeySequenceConvention : IIdConvention
    {
        public void Apply(IIdentityInstance instance)
        {
            // Check, we only support up to 30 characters for sequence names.
            string seqName = string.Format("SEQ_{0}", instance.EntityType.Name);
            // The name is cut to 30 characters. Two entity names that share their first 26
            // characters after SEQ_ get the same sequence.
            seqName = seqName.Length > 30 ? seqName.Substring(0, 30) : seqName;
            instance.GeneratedBy.Sequence(seqName);
        }
    }
}
