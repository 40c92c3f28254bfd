using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace tests
{
    /// <summary>
    /// Fecha as caixas de mensagem que o código abre (MessageBox bloqueia sob Xvfb) e devolve os
    /// títulos delas.
    /// </summary>
    static class Caixas
    {
        public const string SerieTeste = "5EFA20261213";

        public static List<string> Dispensar(Action acao)
        {
            var titulos = new List<string>();
            using (var t = new Timer { Interval = 100 })
            {
                t.Tick += (s, e) =>
                {
                    foreach (var f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        titulos.Add(f.Text);
                        f.Close();
                    }
                };
                t.Start();
                acao();
                t.Stop();
            }
            return titulos;
        }

        /// <summary>Executa o trabalho, confere que nenhuma caixa apareceu e devolve o resultado.</summary>
        public static T Sem<T>(Func<T> trabalho)
        {
            T r = default(T);
            Xunit.Assert.Empty(Dispensar(() => r = trabalho()));
            return r;
        }
    }
}
