/*
 * Generic Entity Framework repository base; each instance owns one context, and Add, Update and
 * Delete only stage changes until SaveChanges writes them.
 */
using WelroFen.DataAccess;
using System;
using System.Linq;

namespace WelroFen.Repository.Base
{
    public abstract class Repository<TEntity> : IDisposable, IRepository<TEntity> where TEntity : class
    {
        private WelroFenDBEntities ctx = new WelroFenDBEntities();

        public IQueryable<TEntity> GetAll() => ctx.Set<TEntity>();

        /// <summary>
        /// The Func predicate makes Where run in memory over every loaded row, not in the database
        /// query.
        /// </summary>
        public IQueryable<TEntity> Get(Func<TEntity, Boolean> predicate) => GetAll().Where(predicate).AsQueryable();

        public TEntity Find(params object[] key) => ctx.Set<TEntity>().Find(key);

        public void Update(TEntity obj) => ctx.Entry(obj).State = System.Data.Entity.EntityState.Modified;

        public void SaveChanges() => ctx.SaveChanges();

        public void Add(TEntity obj) => ctx.Set<TEntity>().Add(obj);

        /// <summary>
        /// ToList loads the matches first, so removal doesn't alter the set mid-enumeration.
        /// </summary>
        public void Delete(Func<TEntity, bool> predicate) => ctx.Set<TEntity>().Where(predicate).ToList().ForEach(del => ctx.Set<TEntity>().Remove(del));

        public void Dispose() => ctx.Dispose();
    }
}
