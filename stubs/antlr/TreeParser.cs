// Stand-in of the ANTLR 2 C# tree-parser runtime: the members SqlWalker calls and one plain
// tree node class.
using System;

namespace antlr.collections
{
    /// <summary>A tree node: a token type and text, a first child and a next sibling.</summary>
    public interface AST
    {
        int Type { get; }

        string getText();

        AST getFirstChild();

        AST getNextSibling();
    }
}

namespace antlr
{
    using antlr.collections;

    /// <summary>A plain tree node; the children given are linked as siblings in order.</summary>
    public class CommonAST : AST
    {
        private readonly string text;
        private AST firstChild;
        private AST nextSibling;

        public CommonAST(int type, string text, params AST[] children)
        {
            Type = type;
            this.text = text;
            for (int i = children.Length - 1; i >= 0; i--)
            {
                ((CommonAST)children[i]).nextSibling = firstChild;
                firstChild = children[i];
            }
        }

        public int Type { get; private set; }

        public string getText() { return text; }

        public AST getFirstChild() { return firstChild; }

        public AST getNextSibling() { return nextSibling; }

        public override string ToString() { return text; }
    }

    /// <summary>Base of the generated tree walkers.</summary>
    public class TreeParser
    {
        /// <summary>Stands for a missing node; its type is NULL_TREE_LOOKAHEAD (3).</summary>
        public static readonly AST ASTNULL = new CommonAST(3, "<ASTNULL>");

        /// <summary>The node after the subtree the last rule consumed.</summary>
        protected AST retTree_;

        protected string[] tokenNames;

        /// <summary>Throws MismatchedTokenException unless the node is present and of the type.</summary>
        protected void match(AST t, int ttype)
        {
            if (t == null || t == ASTNULL || t.Type != ttype)
            {
                throw new MismatchedTokenException(tokenNames, t, ttype);
            }
        }
    }

    public class RecognitionException : Exception
    {
        public RecognitionException(string message) : base(message) { }
    }

    public class NoViableAltException : RecognitionException
    {
        public NoViableAltException(AST t)
            : base("unexpected AST node: " + (t == null ? "null" : t.ToString()))
        {
        }
    }

    public class MismatchedTokenException : RecognitionException
    {
        public MismatchedTokenException(string[] tokenNames, AST t, int expecting)
            : base("mismatched AST node: " + (t == null ? "null" : t.ToString()) + ", expecting "
                + (tokenNames != null && expecting < tokenNames.Length ? tokenNames[expecting] : expecting.ToString()))
        {
        }
    }
}
