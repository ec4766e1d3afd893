namespace RalmeZa.Service
{
    using System.Collections.Generic;

    /// <summary>
    /// Generic create, read, update and delete for one entity type. In Service&lt;T&gt; changes
    /// stay pending until Commit.
    /// </summary>
    public interface IService<T> where T : class
    {
        T GetById(int id);
        IEnumerable<T> GetAll();
        void Add(T entity);
        void Update(T entity);
        void Delete(T entity);
        void Commit();
    }
}
