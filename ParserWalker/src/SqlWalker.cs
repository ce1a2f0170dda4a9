/*
 * Evaluates an antlr tree holding a SQL condition and returns a bool for the logical part or a
 * MatheOperator value for expressions. logical_expr handles AND, OR and NOT and passes comparisons
 * to comp_exp. comp_exp reads its operands through arith_expr, which descends through unary_expr
 * and atom_expr into constant, count_function, identifier, displayed_column and string_literal.
 * Every leaf value comes from a protected virtual hook such as evaluate, makeInt or sum, and
 * arithmetic and comparison are delegated to methods on those values. Each rule stores the node
 * after the subtree it consumed in the inherited retTree_ field, and the caller must read that
 * field straight after the call, before another rule overwrites it.
 */
namespace Parser.Walker
{
    using System;

    /// <summary>
    /// antlr.TreeParser supplies match, which checks a node's type and throws on a mismatch, along
    /// with the shared retTree_ cursor, ASTNULL and the tokenNames used in error messages.
    /// </summary>
    internal class SqlWalker:antlr.TreeParser
    {
        /// <summary>
        /// These constants repeat SqlParserTokenTypes value for value and also index tokenNames_,
        /// so all three must be kept in step.
        /// </summary>
        public const int EOF = 1;
        public const int NULL_TREE_LOOKAHEAD = 3;
        public const int SELECT_STATEMENT = 4;
        public const int SELECT_LIST = 5;
        public const int SELECT_ELEMENT = 6;
        public const int SELECT_EXPR = 7;
        public const int SELECT_ITEM = 8;
        public const int FROM_LIST = 9;
        public const int WHERE_CONDITION = 10;
        public const int SQL_IDENTIFIER = 11;
        public const int SQL_LITERAL = 12;
        public const int GROUP_FUNCTION = 13;
        public const int GROUP_CONDITION = 14;
        public const int GROUP_ELEMENT = 15;
        public const int ORDER_CONDITION = 16;
        public const int HAVING_CONDITION = 17;
        public const int TABLE_COLUMNS = 18;
        public const int DISPLAY_TABLE = 19;
        public const int DISPLAY_COLUMN = 20;
        public const int SEMICOLON = 21;
        public const int LPAREN = 22;
        public const int RPAREN = 23;
        public const int SELECT = 24;
        public const int ALL = 25;
        public const int DISTINCT = 26;
        public const int ASTERISK = 27;
        public const int COMMA = 28;
        public const int WHERE = 29;
        public const int ORDER = 30;
        public const int BY = 31;
        public const int INTEGER = 32;
        public const int ASC = 33;
        public const int DESC = 34;
        public const int GROUP = 35;
        public const int HAVING = 36;
        public const int OR = 37;
        public const int AND = 38;
        public const int NOT = 39;
        public const int EQ = 40;
        public const int NE = 41;
        /// <summary>
        /// An LI node is evaluated with lt in comp_exp.
        /// </summary>
        public const int LI = 42;
        public const int GT = 43;
        public const int LE = 44;
        public const int GE = 45;
        public const int IS = 46;
        public const int NULL = 47;
        public const int LIKE = 48;
        public const int ESCAPE = 49;
        public const int PLUS = 50;
        public const int MINUS = 51;
        public const int DIVIDE = 52;
        public const int FROM = 53;
        public const int DOT_STAR = 54;
        public const int DOT = 55;
        public const int COUNT = 56;
        public const int AVG = 57;
        public const int MAX = 58;
        public const int MIN = 59;
        public const int SUM = 60;
        public const int AS = 61;
        public const int UNICODE_LITERAL = 62;
        public const int ASCII_LITERAL = 63;
        public const int NON_QUOTED_IDENTIFIER = 64;
        public const int QUOTED_IDENTIFIER = 65;
        public const int REAL = 66;
        public const int HEX_LITERAL = 67;
        public const int ANY = 68;
        public const int CLOSE = 69;
        public const int COLUMN = 70;
        public const int IS_NULL = 71;
        public const int IS_NOT_NULL = 72;
        public const int NOT_LIKE = 73;
        public const int UNARY_MINUS = 74;
        public const int UNARY_PLUS = 75;
        public const int COLON = 76;
        public const int WS = 77;
        public const int SINGLE_LINE_COMMENT = 78;
        public const int MULTI_LINE_COMMENT = 79;
        public const int LETTER = 80;
        public const int DIGIT = 81;
        public const int EXPONENT = 82;
        public const int NUMBER = 83;
        /// <summary>
        /// These are the hooks that turn leaves and aggregates into values. In this class each body
        /// returns null. Because comp_exp and arith_expr immediately call methods on what the hooks
        /// return, real values must come from an overriding implementation.
        /// </summary>
        protected virtual Parser.Item.MatheOperator count(bool all, Parser.Item.MatheOperator mo) { return null; }
        protected virtual Parser.Item.MatheOperator sum(bool all, Parser.Item.MatheOperator mo) { return null; }
        protected virtual Parser.Item.MatheOperator avg(bool all, Parser.Item.MatheOperator mo) { return null; }
        protected virtual Parser.Item.MatheOperator min(bool all, Parser.Item.MatheOperator mo) { return null; }
        protected virtual Parser.Item.MatheOperator max(bool all, Parser.Item.MatheOperator mo) { return null; }
        /// <summary>
        /// evaluate receives a bare identifier's stringValue(), a SELECT_ITEM node's raw text, or a
        /// three-part name joined with dots by displayed_column.
        /// </summary>
        protected virtual Parser.Item.MatheOperator evaluate(string column) { return null; }
        /// <summary>
        /// groupID receives the text of a GROUP_ELEMENT leaf node.
        /// </summary>
        protected virtual Parser.Item.MatheOperator groupID(string gID) { return null; }
        protected virtual Parser.Item.MatheOperator makeInt(int i) { return null; }
        protected virtual Parser.Item.MatheOperator makeFloat(float f) { return null; }
        protected virtual Parser.Item.MatheOperator makeNull() { return null; }
        /// <summary>
        /// makeString is always passed a single quote as delim. UNICODE_LITERAL text reaches it
        /// with its first character removed.
        /// </summary>
        protected virtual Parser.Item.MatheOperator makeString(string text, string delim) { return null; }
        public SqlWalker()
        {
            // Assigning the static table gives inherited error reporting the readable names,
            // indexed by the constants above.
            tokenNames = tokenNames_;
        }

        /// <summary>
        /// Walks one boolean node and returns its truth value. AND and OR each take two logical
        /// children, and NOT takes one. The comparison node types are passed to comp_exp, and any
        /// other type throws NoViableAltException.
        /// </summary>
        public bool logical_expr(antlr.collections.AST _t) {
            bool ret;
            bool RHS;

            // A missing node is replaced by ASTNULL so that .Type can be read. ASTNULL's type
            // matches no case here, so it throws rather than dereferencing null.
            if (_t == null) _t = antlr.TreeParser.ASTNULL;
            switch ( _t.Type )
            {
            case AND:
                {
                    // This is the descent pattern every rule uses: remember the node, check its
                    // type, walk its children from the first child, then go back to the remembered
                    // node and step to its next sibling. That last step is why retTree_ ends up
                    // after the whole subtree.
                    antlr.collections.AST __t2 = _t;
                    match(_t,AND);
                    _t = _t.getFirstChild();
                    bool LHS = logical_expr(_t);
                    _t = retTree_;
                    RHS = logical_expr(_t);
                    _t = retTree_;
                    _t = __t2;
                    _t = _t.getNextSibling();
                    // Both operands have already been walked and evaluated, so hooks on the right
                    // side run even when the left side alone decides the result.
                    ret = LHS && RHS;
                    break;
                }
            case OR:
                {
                    antlr.collections.AST __t3 = _t;
                    match(_t,OR);
                    _t = _t.getFirstChild();
                    bool LHS2 = logical_expr(_t);
                    _t = retTree_;
                    RHS = logical_expr(_t);
                    _t = retTree_;
                    _t = __t3;
                    _t = _t.getNextSibling();
                    ret = LHS2 || RHS;
                    break;
                }
            case NOT:
                {
                    antlr.collections.AST __t4 = _t;
                    match(_t,NOT);
                    _t = _t.getFirstChild();
                    bool val = logical_expr(_t);
                    _t = retTree_;
                    _t = __t4;
                    _t = _t.getNextSibling();
                    // For example, NOT(EQ(a, b)) returns true whenever comp_exp returns false for
                    // a = b.
                    ret = ! val;
                    break;
                }
            case EQ:
            case NE:
            case LI:
            case GT:
            case LE:
            case GE:
            case LIKE:
            case IS_NULL:
            case IS_NOT_NULL:
            case NOT_LIKE:
                {
                    // comp_exp consumes the comparison node itself, so the cursor comes back from
                    // retTree_ rather than from a sibling step here.
                    ret = comp_exp(_t);
                    _t = retTree_;
                    break;
                }
            default:
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            retTree_ = _t;
            return ret;
        }

        /// <summary>
        /// Evaluates one comparison node into a bool. Binary operators take exactly two arith_expr
        /// children, and the first child is the left operand. LIKE and NOT_LIKE may add an ESCAPE
        /// marker followed by a string literal, and the two null tests take a single operand. The
        /// actual comparison is done by the left operand's MatheOperator method.
        /// </summary>
        public bool comp_exp(antlr.collections.AST _t) {
            // Every case either assigns ret or throws, so this initial false is never returned as
            // a result.
            bool ret = false;

            Parser.Item.MatheOperator left = null;
            Parser.Item.MatheOperator right = null;
            Parser.Item.MatheOperator extra = null;


            if (_t == null) _t = antlr.TreeParser.ASTNULL;
            switch ( _t.Type )
            {
            case EQ:
                {
                    antlr.collections.AST __t232 = _t;
                    match(_t,EQ);
                    _t = _t.getFirstChild();
                    left=arith_expr(_t);
                    _t = retTree_;
                    right=arith_expr(_t);
                    _t = retTree_;
                    _t = __t232;
                    _t = _t.getNextSibling();
                    
                    // Equality is decided by the left value's eq, so operand order matters if eq
                    // is not symmetric in MatheOperator.
                    ret = left.eq(right);
                    
                    break;
                }
            case NE:
                {
                    antlr.collections.AST __t233 = _t;
                    match(_t,NE);
                    _t = _t.getFirstChild();
                    left=arith_expr(_t);
                    _t = retTree_;
                    right=arith_expr(_t);
                    _t = retTree_;
                    _t = __t233;
                    _t = _t.getNextSibling();
                    
                    ret = left.ne(right);
                    
                    break;
                }
            case LI:
                {
                    antlr.collections.AST __t234 = _t;
                    match(_t,LI);
                    _t = _t.getFirstChild();
                    left=arith_expr(_t);
                    _t = retTree_;
                    right=arith_expr(_t);
                    _t = retTree_;
                    _t = __t234;
                    _t = _t.getNextSibling();
                    
                    // LI maps to lt, for example a LI node over 2 and 5 returns 2.lt(5).
                    ret = left.lt(right);
                    
                    break;
                }
            case GT:
                {
                    antlr.collections.AST __t235 = _t;
                    match(_t,GT);
                    _t = _t.getFirstChild();
                    left=arith_expr(_t);
                    _t = retTree_;
                    right=arith_expr(_t);
                    _t = retTree_;
                    _t = __t235;
                    _t = _t.getNextSibling();
                    
                    ret = left.gt(right);
                    
                    break;
                }
            case LE:
                {
                    antlr.collections.AST __t236 = _t;
                    match(_t,LE);
                    _t = _t.getFirstChild();
                    left=arith_expr(_t);
                    _t = retTree_;
                    right=arith_expr(_t);
                    _t = retTree_;
                    _t = __t236;
                    _t = _t.getNextSibling();
                    
                    ret = left.le(right);
                    
                    break;
                }
            case GE:
                {
                    antlr.collections.AST __t237 = _t;
                    match(_t,GE);
                    _t = _t.getFirstChild();
                    left=arith_expr(_t);
                    _t = retTree_;
                    right=arith_expr(_t);
                    _t = retTree_;
                    _t = __t237;
                    _t = _t.getNextSibling();
                    
                    ret = left.ge(right);
                    
                    break;
                }
            case LIKE:
                {
                    antlr.collections.AST __t238 = _t;
                    match(_t,LIKE);
                    _t = _t.getFirstChild();
                    left=arith_expr(_t);
                    _t = retTree_;
                    right=arith_expr(_t);
                    _t = retTree_;
                    {
                        if (_t == null) _t = antlr.TreeParser.ASTNULL;
                        switch ( _t.Type )
                        {
                        case NULL_TREE_LOOKAHEAD:
                            {
                                break;
                            }
                        case ESCAPE:
                            {
                                // ESCAPE is a marker sibling, not a parent. The escape text is the
                                // node right after it, and it must be a UNICODE_LITERAL or
                                // ASCII_LITERAL because string_literal throws on anything else.
                                match(_t,ESCAPE);
                                _t = _t.getNextSibling();
                                extra=string_literal(_t);
                                _t = retTree_;
                                break;
                            }
                        default:
                            {
                                throw new antlr.NoViableAltException(_t);
                            }
                        }
                    }
                    _t = __t238;
                    _t = _t.getNextSibling();
                    
                    // The final true marks a plain LIKE. NOT_LIKE below makes the same call with
                    // false instead of negating the result here.
                    ret = left.like(right, extra,true);
                    
                    break;
                }
            case NOT_LIKE:
                {
                    antlr.collections.AST __t239 = _t;
                    match(_t,NOT_LIKE);
                    _t = _t.getFirstChild();
                    left=arith_expr(_t);
                    _t = retTree_;
                    right=arith_expr(_t);
                    _t = retTree_;
                    {
                        if (_t == null) _t = antlr.TreeParser.ASTNULL;
                        switch ( _t.Type )
                        {
                        case NULL_TREE_LOOKAHEAD:
                            {
                                break;
                            }
                        case ESCAPE:
                            {
                                match(_t,ESCAPE);
                                _t = _t.getNextSibling();
                                extra=string_literal(_t);
                                _t = retTree_;
                                break;
                            }
                        default:
                            {
                                throw new antlr.NoViableAltException(_t);
                            }
                        }
                    }
                    _t = __t239;
                    _t = _t.getNextSibling();
                    
                    ret = left.like(right, extra, false);
                    
                    break;
                }
            case IS_NULL:
                {
                    antlr.collections.AST __t240 = _t;
                    match(_t,IS_NULL);
                    _t = _t.getFirstChild();
                    // IS_NULL has one child only, so there is no right operand.
                    left=arith_expr(_t);
                    _t = retTree_;
                    _t = __t240;
                    _t = _t.getNextSibling();
                    
                    ret = left.isNull();
                    
                    break;
                }
            case IS_NOT_NULL:
                {
                    antlr.collections.AST __t241 = _t;
                    match(_t,IS_NOT_NULL);
                    _t = _t.getFirstChild();
                    left=arith_expr(_t);
                    _t = retTree_;
                    _t = __t241;
                    _t = _t.getNextSibling();
                    
                    // IS NOT NULL is the negation of the same isNull test, so both forms always
                    // give opposite results for one value.
                    ret = ! left.isNull();
                    
                    break;
                }
            default:
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            retTree_ = _t;
            return ret;
        }

        /// <summary>
        /// Evaluates one arithmetic subtree into a MatheOperator. PLUS, MINUS, ASTERISK and DIVIDE
        /// each have two arith_expr children, left then right, so nesting such as PLUS(a,
        /// ASTERISK(b, c)) follows the tree shape rather than any operator precedence. All other
        /// accepted node types go to unary_expr.
        /// </summary>
        public Parser.Item.MatheOperator arith_expr(antlr.collections.AST _t) {
            Parser.Item.MatheOperator node = null;
            Parser.Item.MatheOperator LHS;
            Parser.Item.MatheOperator RHS;

            if (_t == null) _t = antlr.TreeParser.ASTNULL;
            switch ( _t.Type )
            {
            case PLUS:
                {
                    antlr.collections.AST __t242 = _t;
                    match(_t,PLUS);
                    _t = _t.getFirstChild();
                    LHS=arith_expr(_t);
                    _t = retTree_;
                    RHS=arith_expr(_t);
                    _t = retTree_;
                    _t = __t242;
                    _t = _t.getNextSibling();
                    
                    node = LHS.plus(RHS);
                    
                    break;
                }
            case MINUS:
                {
                    antlr.collections.AST __t243 = _t;
                    match(_t,MINUS);
                    _t = _t.getFirstChild();
                    LHS=arith_expr(_t);
                    _t = retTree_;
                    RHS=arith_expr(_t);
                    _t = retTree_;
                    _t = __t243;
                    _t = _t.getNextSibling();
                    
                    node = LHS.minus(RHS);
                    
                    break;
                }
            case ASTERISK:
                {
                    antlr.collections.AST __t244 = _t;
                    match(_t,ASTERISK);
                    _t = _t.getFirstChild();
                    LHS=arith_expr(_t);
                    _t = retTree_;
                    RHS=arith_expr(_t);
                    _t = retTree_;
                    _t = __t244;
                    _t = _t.getNextSibling();
                    
                    // ASTERISK is multiplication here. In count_function it instead stands for
                    // COUNT(*).
                    node = LHS.star(RHS);
                    
                    break;
                }
            case DIVIDE:
                {
                    antlr.collections.AST __t245 = _t;
                    match(_t,DIVIDE);
                    _t = _t.getFirstChild();
                    LHS=arith_expr(_t);
                    _t = retTree_;
                    RHS=arith_expr(_t);
                    _t = retTree_;
                    _t = __t245;
                    _t = _t.getNextSibling();
                    
                    node = LHS.div(RHS);
                    
                    break;
                }
            // These are exactly the node types that unary_expr accepts. Anything else, such as a
            // comparison node in operand position, throws.
            case SELECT_ITEM:
            case GROUP_FUNCTION:
            case GROUP_ELEMENT:
            case DISPLAY_COLUMN:
            case INTEGER:
            case NULL:
            case COUNT:
            case AVG:
            case MAX:
            case MIN:
            case SUM:
            case UNICODE_LITERAL:
            case ASCII_LITERAL:
            case NON_QUOTED_IDENTIFIER:
            case QUOTED_IDENTIFIER:
            case REAL:
            case HEX_LITERAL:
            case UNARY_MINUS:
            case UNARY_PLUS:
                {
                    node=unary_expr(_t);
                    _t = retTree_;
                    break;
                }
            default:
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            retTree_ = _t;
            return node;
        }

        /// <summary>
        /// Turns a UNICODE_LITERAL or ASCII_LITERAL leaf into a value through makeString. It is
        /// used both for constants and for the text after ESCAPE.
        /// </summary>
        public Parser.Item.MatheOperator  string_literal(antlr.collections.AST _t)
        {
    Parser.Item.MatheOperator ret = null;

            antlr.collections.AST unic = null;
            antlr.collections.AST asc = null;

            if (_t == null) _t = antlr.TreeParser.ASTNULL;
            switch ( _t.Type )
            {
            case UNICODE_LITERAL:
                {
                    unic = _t;
                    match(_t,UNICODE_LITERAL);
                    _t = _t.getNextSibling();
                    
                    // Substring(1) drops the first character of the token text, so a six-character
                    // token text passes its last five characters. A zero-length text would make
                    // Substring throw.
                    ret = makeString(unic.getText().Substring(1),"'");
                    
                    break;
                }
            case ASCII_LITERAL:
                {
                    asc = _t;
                    match(_t,ASCII_LITERAL);
                    _t = _t.getNextSibling();
                    
                    // ASCII literals are passed with their full token text.
                    ret = makeString(asc.getText(),"'");
                    
                    break;
                }
            default:
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            retTree_ = _t;
            return ret;
        }

        /// <summary>
        /// Handles sign prefixes above an atom. UNARY_MINUS and UNARY_PLUS each take one child that
        /// is itself a unary_expr, so signs can stack. Other accepted types go to atom_expr.
        /// </summary>
        public Parser.Item.MatheOperator  unary_expr(antlr.collections.AST _t)
        {
    Parser.Item.MatheOperator node = null;

            if (_t == null) _t = antlr.TreeParser.ASTNULL;
            switch ( _t.Type )
            {
            case UNARY_MINUS:
                {
                    antlr.collections.AST __t247 = _t;
                    match(_t,UNARY_MINUS);
                    _t = _t.getFirstChild();
                    // The child must be a sign node or an atom. A binary operator such as PLUS
                    // directly under UNARY_MINUS is not in unary_expr's cases and throws.
                    node = unary_expr(_t);
                    _t = retTree_;
                    _t = __t247;
                    _t = _t.getNextSibling();
                    
                    // Negation is applied after the child is evaluated. For example,
                    // UNARY_MINUS(UNARY_MINUS(x)) calls negate twice.
                    node = node.negate();
                    
                    break;
                }
            case UNARY_PLUS:
                {
                    antlr.collections.AST __t248 = _t;
                    match(_t,UNARY_PLUS);
                    _t = _t.getFirstChild();
                    // Unary plus returns the child's value unchanged and calls no MatheOperator
                    // method.
                    node=unary_expr(_t);
                    _t = retTree_;
                    _t = __t248;
                    _t = _t.getNextSibling();
                    break;
                }
            case SELECT_ITEM:
            case GROUP_FUNCTION:
            case GROUP_ELEMENT:
            case DISPLAY_COLUMN:
            case INTEGER:
            case NULL:
            case COUNT:
            case AVG:
            case MAX:
            case MIN:
            case SUM:
            case UNICODE_LITERAL:
            case ASCII_LITERAL:
            case NON_QUOTED_IDENTIFIER:
            case QUOTED_IDENTIFIER:
            case REAL:
            case HEX_LITERAL:
                {
                    node=atom_expr(_t);
                    _t = retTree_;
                    break;
                }
            default:
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            retTree_ = _t;
            return node;
        }

        /// <summary>
        /// Evaluates one leaf or function node. Constants go to constant; GROUP_FUNCTION is
        /// unwrapped; COUNT goes to count_function; SUM, AVG, MIN and MAX read an optional ALL or
        /// DISTINCT and then an arith_expr operand. Identifiers, dotted columns, GROUP_ELEMENT and
        /// SELECT_ITEM are resolved through the evaluate and groupID hooks.
        /// </summary>
        public Parser.Item.MatheOperator  atom_expr(antlr.collections.AST _t)
        {
    Parser.Item.MatheOperator node = null;

            antlr.collections.AST dist = null;
            antlr.collections.AST all = null;
            Parser.Item.StringItem iden;
            antlr.collections.AST select_column = null;
            antlr.collections.AST getext = null;
            Parser.Item.MatheOperator MO;

            if (_t == null) _t = antlr.TreeParser.ASTNULL;
            switch ( _t.Type )
            {
            case INTEGER:
            case NULL:
            case UNICODE_LITERAL:
            case ASCII_LITERAL:
            case REAL:
            case HEX_LITERAL:
                {
                    node=constant(_t);
                    _t = retTree_;
                    break;
                }
            case GROUP_FUNCTION:
                {
                    antlr.collections.AST __t250 = _t;
                    match(_t,GROUP_FUNCTION);
                    _t = _t.getFirstChild();
                    // GROUP_FUNCTION is only a wrapper. Its single child is evaluated by
                    // atom_expr, and its value is returned as is.
                    node = atom_expr(_t);
                    _t = retTree_;
                    _t = __t250;
                    _t = _t.getNextSibling();
                    break;
                }
            case COUNT:
                {
                    antlr.collections.AST __t251 = _t;
                    match(_t,COUNT);
                    _t = _t.getFirstChild();
                    // COUNT's children are parsed by count_function, which, unlike the other
                    // aggregates, requires a leading ASTERISK, ALL or DISTINCT.
                    node=count_function(_t);
                    _t = retTree_;
                    _t = __t251;
                    _t = _t.getNextSibling();
                    break;
                }
            case SUM:
                {
                    antlr.collections.AST __t252 = _t;
                    match(_t,SUM);
                    _t = _t.getFirstChild();
                    // The first child may be ALL or DISTINCT, and matching it moves the cursor to
                    // the operand. For any other allowed type the cursor is left where it is, so
                    // the operand parse starts at that node. A missing child becomes ASTNULL and
                    // throws.
                    if (_t == null) _t = antlr.TreeParser.ASTNULL;
                    switch ( _t.Type )
                    {
                    case ALL:
                        {
                            all = _t;
                            match(_t,ALL);
                            _t = _t.getNextSibling();
                            break;
                        }
                    case DISTINCT:
                        {
                            dist = _t;
                            match(_t,DISTINCT);
                            _t = _t.getNextSibling();
                            break;
                        }
                    // This list is every node type that can begin an arith_expr. Reaching it just
                    // means no keyword was present.
                    case SELECT_ITEM:
                    case GROUP_FUNCTION:
                    case GROUP_ELEMENT:
                    case DISPLAY_COLUMN:
                    case ASTERISK:
                    case INTEGER:
                    case NULL:
                    case PLUS:
                    case MINUS:
                    case DIVIDE:
                    case COUNT:
                    case AVG:
                    case MAX:
                    case MIN:
                    case SUM:
                    case UNICODE_LITERAL:
                    case ASCII_LITERAL:
                    case NON_QUOTED_IDENTIFIER:
                    case QUOTED_IDENTIFIER:
                    case REAL:
                    case HEX_LITERAL:
                    case UNARY_MINUS:
                    case UNARY_PLUS:
                        {
                            break;
                        }
                    default:
                        {
                            throw new antlr.NoViableAltException(_t);
                        }
                    }
                    MO=arith_expr(_t);
                    _t = retTree_;
                    _t = __t252;
                    _t = _t.getNextSibling();
                    
                    // Only DISTINCT switches the flag to false. ALL and no keyword both call
                    // sum(true, MO), so SUM(x) and SUM(ALL x) are evaluated alike.
                    if (dist != null)
                    {
                        node = sum(false, MO);
                    }
                    else
                    {
                        node = sum(true, MO);
                    }
                    
                    break;
                }
            case AVG:
                {
                    // AVG, MIN and MAX below repeat the SUM steps exactly and differ only in the
                    // hook they call.
                    antlr.collections.AST __t254 = _t;
                    match(_t,AVG);
                    _t = _t.getFirstChild();
                    if (_t == null) _t = antlr.TreeParser.ASTNULL;
                    switch ( _t.Type )
                    {
                    case ALL:
                        {
                            all = _t;
                            match(_t,ALL);
                            _t = _t.getNextSibling();
                            break;
                        }
                    case DISTINCT:
                        {
                            dist = _t;
                            match(_t,DISTINCT);
                            _t = _t.getNextSibling();
                            break;
                        }
                    case SELECT_ITEM:
                    case GROUP_FUNCTION:
                    case GROUP_ELEMENT:
                    case DISPLAY_COLUMN:
                    case ASTERISK:
                    case INTEGER:
                    case NULL:
                    case PLUS:
                    case MINUS:
                    case DIVIDE:
                    case COUNT:
                    case AVG:
                    case MAX:
                    case MIN:
                    case SUM:
                    case UNICODE_LITERAL:
                    case ASCII_LITERAL:
                    case NON_QUOTED_IDENTIFIER:
                    case QUOTED_IDENTIFIER:
                    case REAL:
                    case HEX_LITERAL:
                    case UNARY_MINUS:
                    case UNARY_PLUS:
                        {
                            break;
                        }
                    default:
                        {
                            throw new antlr.NoViableAltException(_t);
                        }
                    }
                    MO=arith_expr(_t);
                    _t = retTree_;
                    _t = __t254;
                    _t = _t.getNextSibling();
                    
                    if (dist != null)
                    {
                        node = avg(false, MO);
                    }
                    else
                    {
                        node = avg(true, MO);
                    }
                    
                    break;
                }
            case MIN:
                {
                    antlr.collections.AST __t256 = _t;
                    match(_t,MIN);
                    _t = _t.getFirstChild();
                    if (_t == null) _t = antlr.TreeParser.ASTNULL;
                    switch ( _t.Type )
                    {
                    case ALL:
                        {
                            all = _t;
                            match(_t,ALL);
                            _t = _t.getNextSibling();
                            break;
                        }
                    case DISTINCT:
                        {
                            dist = _t;
                            match(_t,DISTINCT);
                            _t = _t.getNextSibling();
                            break;
                        }
                    case SELECT_ITEM:
                    case GROUP_FUNCTION:
                    case GROUP_ELEMENT:
                    case DISPLAY_COLUMN:
                    case ASTERISK:
                    case INTEGER:
                    case NULL:
                    case PLUS:
                    case MINUS:
                    case DIVIDE:
                    case COUNT:
                    case AVG:
                    case MAX:
                    case MIN:
                    case SUM:
                    case UNICODE_LITERAL:
                    case ASCII_LITERAL:
                    case NON_QUOTED_IDENTIFIER:
                    case QUOTED_IDENTIFIER:
                    case REAL:
                    case HEX_LITERAL:
                    case UNARY_MINUS:
                    case UNARY_PLUS:
                        {
                            break;
                        }
                    default:
                        {
                            throw new antlr.NoViableAltException(_t);
                        }
                    }
                    MO=arith_expr(_t);
                    _t = retTree_;
                    _t = __t256;
                    _t = _t.getNextSibling();
                    
                    if (dist != null)
                    {
                        node = min(false, MO);
                    }
                    else
                    {
                        node = min(true, MO);
                    }
                    
                    break;
                }
            case MAX:
                {
                    antlr.collections.AST __t258 = _t;
                    match(_t,MAX);
                    _t = _t.getFirstChild();
                    if (_t == null) _t = antlr.TreeParser.ASTNULL;
                    switch ( _t.Type )
                    {
                    case ALL:
                        {
                            all = _t;
                            match(_t,ALL);
                            _t = _t.getNextSibling();
                            break;
                        }
                    case DISTINCT:
                        {
                            dist = _t;
                            match(_t,DISTINCT);
                            _t = _t.getNextSibling();
                            break;
                        }
                    case SELECT_ITEM:
                    case GROUP_FUNCTION:
                    case GROUP_ELEMENT:
                    case DISPLAY_COLUMN:
                    case ASTERISK:
                    case INTEGER:
                    case NULL:
                    case PLUS:
                    case MINUS:
                    case DIVIDE:
                    case COUNT:
                    case AVG:
                    case MAX:
                    case MIN:
                    case SUM:
                    case UNICODE_LITERAL:
                    case ASCII_LITERAL:
                    case NON_QUOTED_IDENTIFIER:
                    case QUOTED_IDENTIFIER:
                    case REAL:
                    case HEX_LITERAL:
                    case UNARY_MINUS:
                    case UNARY_PLUS:
                        {
                            break;
                        }
                    default:
                        {
                            throw new antlr.NoViableAltException(_t);
                        }
                    }
                    MO=arith_expr(_t);
                    _t = retTree_;
                    _t = __t258;
                    _t = _t.getNextSibling();
                    
                    if (dist != null)
                    {
                        node = max(false, MO);
                    }
                    else
                    {
                        node = max(true, MO);
                    }
                    
                    break;
                }
            case QUOTED_IDENTIFIER:
            case NON_QUOTED_IDENTIFIER:
                {
                    // Bare identifiers are looked up by the text that StringItem.stringValue()
                    // gives, not by the raw token text.
                    iden=identifier(_t);
                    _t = retTree_;
                    node = evaluate(iden.stringValue());
                    break;
                }
            case DISPLAY_COLUMN:
                {
                    antlr.collections.AST __t260 = _t;
                    match(_t,DISPLAY_COLUMN);
                    _t = _t.getFirstChild();
                    // DISPLAY_COLUMN's children are a three-part name that displayed_column joins
                    // and resolves.
                    node=displayed_column(_t);
                    _t = retTree_;
                    _t = __t260;
                    _t = _t.getNextSibling();
                    break;
                }
            case GROUP_ELEMENT:
                {
                    // GROUP_ELEMENT is a leaf, and its node text goes straight to groupID without
                    // going through identifier.
                    select_column = _t;
                    match(_t,GROUP_ELEMENT);
                    _t = _t.getNextSibling();
                    node = groupID(select_column.getText());
                    break;
                }
            case SELECT_ITEM:
                {
                    getext = _t;
                    match(_t,SELECT_ITEM);
                    _t = _t.getNextSibling();
                    // A SELECT_ITEM leaf is resolved by its raw node text, while identifiers go
                    // through StringItem first.
                    node = evaluate(getext.getText());
                    break;
                }
            default:
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            retTree_ = _t;
            return node;
        }

        /// <summary>
        /// Converts a literal leaf into a value through the make hooks. For every literal type the
        /// node has no children, so the cursor simply moves to the next sibling.
        /// </summary>
        public Parser.Item.MatheOperator  constant(antlr.collections.AST _t)
        {
    Parser.Item.MatheOperator node = null;

            antlr.collections.AST int32 = null;
            antlr.collections.AST real = null;
            antlr.collections.AST hex = null;

            if (_t == null) _t = antlr.TreeParser.ASTNULL;
            switch ( _t.Type )
            {
            case INTEGER:
                {
                    int32 = _t;
                    match(_t,INTEGER);
                    _t = _t.getNextSibling();
                    
                    // Convert.ToInt32 throws FormatException on non-digit text and
                    // OverflowException outside the int range. For example, "2147483648" throws
                    // rather than wrapping.
                    node = makeInt(System.Convert.ToInt32(int32.getText()));
                    
                    break;
                }
            case REAL:
                {
                    real = _t;
                    match(_t,REAL);
                    _t = _t.getNextSibling();
                    
                    // The invariant culture fixes '.' as the decimal separator whatever the
                    // machine's locale, so "1.5" always parses as 1.5f. Values beyond float's
                    // precision are rounded.
                    node = makeFloat(float.Parse(real.getText(), System.Globalization.CultureInfo.InvariantCulture));
                    
                    break;
                }
            case NULL:
                {
                    match(_t,NULL);
                    _t = _t.getNextSibling();
                    
                    // NULL carries no text and becomes whatever makeNull returns.
                    node = makeNull();
                    
                    break;
                }
            case UNICODE_LITERAL:
            case ASCII_LITERAL:
                {
                    node=string_literal(_t);
                    _t = retTree_;
                    break;
                }
            case HEX_LITERAL:
                {
                    hex = _t;
                    match(_t,HEX_LITERAL);
                    _t = _t.getNextSibling();
                    
                    // The first two characters of the text are dropped and the rest is read as
                    // base 16, so "0x1F" becomes 31. Eight hex digits wrap as two's complement, so
                    // "0xFFFFFFFF" gives -1. Nine or more digits throw OverflowException.
                    node = makeInt(System.Convert.ToInt32(hex.getText().Substring(2),16));
                    
                    break;
                }
            default:
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            retTree_ = _t;
            return node;
        }

        /// <summary>
        /// Reads the children of a COUNT node. A lone ASTERISK gives count(true, null). ALL or
        /// DISTINCT must be followed by an arith_expr operand, and they give the flag true or
        /// false.
        /// </summary>
        public Parser.Item.MatheOperator  count_function(antlr.collections.AST _t)
        {
    Parser.Item.MatheOperator node = null;

            Parser.Item.MatheOperator MO = null;

            if (_t == null) _t = antlr.TreeParser.ASTNULL;
            switch ( _t.Type )
            {
            case ASTERISK:
                {
                    match(_t,ASTERISK);
                    _t = _t.getNextSibling();
                    
                    // COUNT(*) has no operand, so the hook receives null for mo and must handle
                    // that.
                    node = count(true, null);
                    
                    break;
                }
            // COUNT(ALL x) and COUNT(*) both pass true and differ only in the operand.
            case ALL:
                {
                    match(_t,ALL);
                    _t = _t.getNextSibling();
                    MO=arith_expr(_t);
                    _t = retTree_;
                    
                    node = count(true, MO);
                    
                    break;
                }
            case DISTINCT:
                {
                    match(_t,DISTINCT);
                    _t = _t.getNextSibling();
                    MO=arith_expr(_t);
                    _t = retTree_;
                    
                    node = count(false, MO);
                    
                    break;
                }
            // A COUNT whose first child is an expression with no keyword lands here and throws,
            // unlike SUM, AVG, MIN and MAX, which treat a missing keyword as ALL.
            default:
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            retTree_ = _t;
            return node;
        }

        /// <summary>
        /// Wraps an identifier leaf in a StringItem. Both forms consume a single node.
        /// </summary>
        public Parser.Item.StringItem  identifier(antlr.collections.AST _t)
        {
    Parser.Item.StringItem ret;

            antlr.collections.AST ident = null;
            antlr.collections.AST quote = null;

            if (_t == null) _t = antlr.TreeParser.ASTNULL;
            switch ( _t.Type )
            {
            case NON_QUOTED_IDENTIFIER:
                {
                    ident = _t;
                    match(_t,NON_QUOTED_IDENTIFIER);
                    _t = _t.getNextSibling();
                    
                    ret = new Parser.Item.StringItem(ident.getText());
                    
                    break;
                }
            case QUOTED_IDENTIFIER:
                {
                    quote = _t;
                    match(_t,QUOTED_IDENTIFIER);
                    _t = _t.getNextSibling();
                    
                    // The quoted form also hands StringItem the characters double quote, [ and ].
                    // The unquoted form passes only the text.
                    ret = new Parser.Item.StringItem(quote.getText(), "\"[]");
                    
                    break;
                }
            default:
                {
                    throw new antlr.NoViableAltException(_t);
                }
            }
            retTree_ = _t;
            return ret;
        }

        /// <summary>
        /// Expects three identifiers separated by two DOT nodes as consecutive siblings. It joins
        /// their stringValue() results with dots and resolves the whole name through evaluate.
        /// </summary>
        public Parser.Item.MatheOperator  displayed_column(antlr.collections.AST _t)
        {
    Parser.Item.MatheOperator node = null;

            Parser.Item.StringItem tName;
            Parser.Item.StringItem dot;
            Parser.Item.StringItem cName;


            tName=identifier(_t);
            _t = retTree_;
            // The DOT nodes are matched and skipped, so they contribute nothing to the name beyond
            // the dots written back in below.
            match(_t,DOT);
            _t = _t.getNextSibling();
            dot=identifier(_t);
            _t = retTree_;
            match(_t,DOT);
            _t = _t.getNextSibling();
            cName=identifier(_t);
            _t = retTree_;
            
            // For example, identifiers a, b and c produce "a.b.c". A name with only two parts
            // fails at the second match(_t, DOT).
            string make = tName.stringValue() + "." + dot.stringValue() + "." + cName.stringValue();
            node = evaluate(make); 
            
            retTree_ = _t;
            return node;
        }

        /// <summary>
        /// This array is indexed by the token constants: entry 0 and entry 2 are placeholders, and
        /// entry 83 is NUMBER. Keyword tokens carry their lower-case spelling, and combined nodes
        /// carry phrases such as "is not null". A new constant needs a new entry at the matching
        /// position.
        /// </summary>
        public static readonly string[] tokenNames_ = new string[] {
            @"""<0>""",
            @"""EOF""",
            @"""<2>""",
            @"""NULL_TREE_LOOKAHEAD""",
            @"""SELECT_STATEMENT""",
            @"""SELECT_LIST""",
            @"""SELECT_ELEMENT""",
            @"""SELECT_EXPR""",
            @"""SELECT_ITEM""",
            @"""FROM_LIST""",
            @"""WHERE_CONDITION""",
            @"""SQL_IDENTIFIER""",
            @"""SQL_LITERAL""",
            @"""GROUP_FUNCTION""",
            @"""GROUP_CONDITION""",
            @"""GROUP_ELEMENT""",
            @"""ORDER_CONDITION""",
            @"""HAVING_CONDITION""",
            @"""TABLE_COLUMNS""",
            @"""DISPLAY_TABLE""",
            @"""DISPLAY_COLUMN""",
            @"""SEMICOLON""",
            @"""LPAREN""",
            @"""RPAREN""",
            @"""select""",
            @"""all""",
            @"""distinct""",
            @"""ASTERISK""",
            @"""COMMA""",
            @"""where""",
            @"""order""",
            @"""by""",
            @"""INTEGER""",
            @"""asc""",
            @"""desc""",
            @"""group""",
            @"""having""",
            @"""or""",
            @"""and""",
            @"""not""",
            @"""EQ""",
            @"""NE""",
            @"""LI""",
            @"""GT""",
            @"""LE""",
            @"""GE""",
            @"""is""",
            @"""null""",
            @"""like""",
            @"""escape""",
            @"""PLUS""",
            @"""MINUS""",
            @"""DIVIDE""",
            @"""from""",
            @"""DOT_STAR""",
            @"""DOT""",
            @"""count""",
            @"""avg""",
            @"""max""",
            @"""min""",
            @"""sum""",
            @"""as""",
            @"""UNICODE_LITERAL""",
            @"""ASCII_LITERAL""",
            @"""NON_QUOTED_IDENTIFIER""",
            @"""QUOTED_IDENTIFIER""",
            @"""REAL""",
            @"""HEX_LITERAL""",
            @"""any""",
            @"""close""",
            @"""column""",
            @"""is null""",
            @"""is not null""",
            @"""not like""",
            @"""uminus""",
            @"""uplus""",
            @"""COLON""",
            @"""WS""",
            @"""SINGLE_LINE_COMMENT""",
            @"""MULTI_LINE_COMMENT""",
            @"""LETTER""",
            @"""DIGIT""",
            @"""EXPONENT""",
            @"""NUMBER"""
        };

    }
}
