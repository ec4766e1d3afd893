/*
 * Generic entity operations on the unit of work's context. Reads query the DbSet, while Add,
 * Update and Delete only mark entities in the shared context, and nothing is written until Commit
 * saves it.
 */
namespace RalmeZa.Service
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using RalmeZa.Data;
    using RalmeZa.Data.Infrastructure;

    public class Service<T> : IService<T> where T : class
    {
        private readonly IUnitOfWork _uow;

        public Service(IUnitOfWork uow)
        {
            _uow = uow;
        }

        protected RalmeZaContext DataContext
        {
            get { return _uow.DataContext; }
        }

        public T GetById(int id)
        {
            // Find gives an entity the context already tracks without a query, and null when no
            // row has the key.
            return DataContext.Set<T>().Find(id);
        }

        public IEnumerable<T> GetAll()
        {
            // Returns the DbSet itself, so each enumeration runs a new query.
            return DataContext.Set<T>();
        }

        public void Add(T entity)
        {
            DataContext.Set<T>().Add(entity);
        }

        public void Update(T entity)
        {
            // Marks every property as modified, so Commit writes all columns; an entity not yet
            // tracked is attached first.
            DataContext.Entry(entity).State = EntityState.Modified;
        }

        public void Delete(T entity)
        {
            DataContext.Set<T>().Remove(entity);
        }

        public void Commit()
        {
            _uow.Commit();
        }
    }
}
