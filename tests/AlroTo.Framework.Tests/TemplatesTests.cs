/*
 * Drives the template node base class through a small subclass that writes its name and order
 * number and then processes its children.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlroTo.Framework.Templates;
using Xunit;

namespace AlroTo.Framework.Tests
{
    public class TemplatesTests
    {
        private class No : BaseNode
        {
            private readonly string nome;

            public No(string nome)
            {
                this.nome = nome;
            }

            public override void Process(StringBuilder sb, int ident, int ordem)
            {
                sb.Append(nome + ordem + ";");
                ProcessChildNodes(sb, ident, ordem);
            }

            public void Falhar(Exception e) { AddError(e); }

            public List<string> Parametros(string texto)
            {
                List<string> parametros = new List<string> { "antigo" };
                InitParams(parametros, texto);
                return parametros;
            }
        }

        [Fact]
        public void ChildrenAreProcessedInTheOrderTheyWereAdded()
        {
            No raiz = new No("raiz");
            INode filho = raiz.Add(new No("a"));
            filho.Add(new No("a1"));
            raiz.Add(new No("b"));
            StringBuilder sb = new StringBuilder();
            raiz.Process(sb, 0, 1);
            // Each node appends its name plus ordem, and children get the same ordem 1: raiz1;
            // then a1; then child a1 gives a11; then b1;.
            Assert.Equal("raiz1;a1;a11;b1;", sb.ToString());
            Assert.Same(raiz, filho.Parent);
        }

        [Fact]
        public void AddErrorWritesIntoTheTreeMessagesAndNothingWithoutATree()
        {
            No no = new No("x");
            Exception erro = new Exception("externo", new Exception("interno"));
            // Without a tree the first error is dropped, so only the second call produces
            // messages.
            no.Falhar(erro);
            no.Tree = new TreeNodes();
            no.Falhar(erro);
            // The messages are the class name, the outer message, the inner message further
            // indented, and a closing blank line.
            Assert.Equal(new[] { "Classe: No", "  Erro: externo", "        interno", "" }, no.Tree.Messsages);
        }

        [Fact]
        public void InitParamsListsEachNameOnce()
        {
            // The preloaded antigo is gone, and nome, used twice, appears once.
            Assert.Equal(new[] { "nome", "valor" }, new No("x").Parametros("$$$(nome) = $$$(valor), $$$(nome)"));
        }
    }
}
