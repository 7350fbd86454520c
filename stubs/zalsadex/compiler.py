"""Stand-in for zalsadex.compiler, the command line that examU's Python.cs runs.

    python -u -c "import zalsadex.compiler; zalsadex.compiler.main()" --background=True
        --logpath=TEMP --output=DIR --problems=DIR [--debug=True --debugname=NAME.html]
        [--fullexam=True] [--mldaemon=True] INPUT

With --debug=True and --debugname it writes the preview page <output>/<debugname>; otherwise it
writes the Moodle XML quiz <output>/<input name>.xml. Everything it does is appended to
<logpath>/zalsadex.log. --start-matlab-daemon and --stop-matlab-daemon return at once: the
stand-in runs no Matlab. Instances, Matlab blocks and the full markup are not computed.
"""
import configparser
import html
import os
import re
import sys
import textwrap
import time
import xml.etree.ElementTree as ET

CFG = configparser.ConfigParser()
CFG.read(os.path.join(os.path.dirname(__file__), 'config', 'zalsadex.cfg'), encoding='utf-8')
VERSION = CFG.get('zalsadex', 'version', fallback='stand-in')

# A tag in the markup: a call @fn(...)@, a block tag @name@ / @;name@ or an empty tag @lb;@
TAG = re.compile(r'@(?:(\w+)\((.*?)\)|;?\w+;?)@')


def parse_args(argv):
    """Splits --key=value switches (a bare --switch means True) from the input file, which is last."""
    opts, infile = {}, None
    for arg in argv:
        if arg.startswith('--'):
            key, eq, value = arg[2:].partition('=')
            opts[key] = value if eq else 'True'
        else:
            infile = arg
    return opts, infile


def log(opts, message):
    """Appends the line to the log, then prints it; main() lets stdout replace what it cannot encode."""
    line = time.strftime('%Y-%m-%d %H:%M:%S ') + message
    if opts.get('logpath'):
        with open(os.path.join(opts['logpath'], 'zalsadex.log'), 'a', encoding='utf-8') as f:
            f.write(line + '\n')
    print(line)


def read(path):
    """Text of a file in UTF-8 or, where its bytes are no UTF-8, in Windows-1252."""
    with open(path, 'rb') as f:
        data = f.read()
    try:
        return data.decode('utf-8-sig')
    except UnicodeDecodeError:
        return data.decode('cp1252')


def block(text, name):
    """Text of the first @name@ ... @;name@ (or @endname@) block, dedented; '' if there is none."""
    m = re.search('@%s@(.*?)@(?:;|end)%s@' % (name, name), text, re.S)
    return textwrap.dedent(m.group(1).strip('\r\n')).strip() if m else ''


def config(text):
    """The key=value lines of the @config@ block."""
    pairs = (line.split('=', 1) for line in block(text, 'config').splitlines() if '=' in line)
    return {k.strip(): v.strip() for k, v in pairs}


def split_args(s):
    """Splits call arguments at the commas outside brackets and quotes."""
    parts, cur, depth, quote = [], '', 0, None
    for c in s:
        if quote:
            quote = None if c == quote else quote
        elif c in '"\'':
            quote = c
        elif c in '([':
            depth += 1
        elif c in ')]':
            depth -= 1
        elif c == ',' and depth == 0:
            parts.append(cur.strip())
            cur = ''
            continue
        cur += c
    return parts + [cur.strip()] if cur.strip() else parts


def items(v):
    return split_args(v[1:-1]) if v.startswith('[') else [v]


def unquote(v):
    return v[1:-1] if len(v) > 1 and v[0] in '"\'' and v[-1] == v[0] else v


def number(x):
    return ('%.5f' % x).rstrip('0').rstrip('.')


def cloze_text(s):
    return html.escape(re.sub(r'([}#~/"\\])', r'\\\1', s), quote=False)


def cloze(fn, argtext, tolerance):
    """Moodle Cloze field of @numericalans(points, value, ...)@ or
    @chooseans(points, ["a", ...], [correct 1-based indexes], ...)@."""
    args = split_args(argtext)
    kw = dict(a.split('=', 1) for a in args if re.match(r'\w+=', a))
    pos = [a for a in args if not re.match(r'\w+=', a)]
    if fn == 'numericalans':
        points, values = [float(p) for p in items(pos[0])], items(pos[1])
        tol = kw.get('tolerance', tolerance)
        answers = ['%%%s%%%s:%s' % (number(100 * p / max(points)), v, tol) for p, v in zip(points, values)]
        return '{%s:NUMERICAL:%s}' % (number(max(points)), '~'.join(answers))
    options = [unquote(o) for o in items(pos[1])]
    correct = [int(i) for i in items(pos[2]) if i]
    if kw.get('noneoftheabove') == 'True':
        options.append('None of the above')
    multi, display = kw.get('multi') == 'True', kw.get('display', 'VERTICAL')
    suffix = {'HORIZONTAL': 'H', 'VERTICAL': '' if multi else 'V'}.get(display, '')
    suffix += 'S' if kw.get('shuffle') == 'True' else ''
    kind = ('MULTIRESPONSE' if multi else 'MULTICHOICE') + ('_' + suffix if suffix else '')
    share = 100 / len(correct) if multi and correct else 100
    answers = ['%%%s%%%s' % (number(share if i + 1 in correct else 0), cloze_text(o)) for i, o in enumerate(options)]
    return '{%s:%s:%s}' % (number(float(pos[0])), kind, '~'.join(answers))


def render(text, tolerance=None):
    """HTML of a block: the text escaped, tags kept readable; with a tolerance the
    @numericalans(...)@ and @chooseans(...)@ calls become Cloze fields. Returns (html, fields)."""
    out, pos, fields = [], 0, 0
    for m in TAG.finditer(text):
        out.append(html.escape(text[pos:m.start()]))
        if tolerance is not None and m.group(1) in ('numericalans', 'chooseans'):
            out.append(cloze(m.group(1), m.group(2), tolerance))
            fields += 1
        else:
            out.append('<code>%s</code>' % html.escape(m.group(0)))
        pos = m.end()
    out.append(html.escape(text[pos:]))
    return '<div style="white-space:pre-wrap">%s</div>' % ''.join(out), fields


def title(text):
    return block(text, 'name') or block(text, 'title')


def exam_problems(opts, text):
    """(name, path or None) of every problem that the @problems@ block of an exam lists."""
    folder = os.path.join(opts['problems'], block(text, 'problempath'))
    found = []
    for name in filter(None, map(str.strip, block(text, 'problems').splitlines())):
        paths = [os.path.join(folder, name + ext) for ext in ('', '.xmu', '.pro')]
        found.append((name, next((p for p in paths if os.path.isfile(p)), None)))
        if found[-1][1] is None:
            log(opts, 'problem not found: ' + name)
    return found


def preview(opts, text):
    """Writes <output>/<debugname>: title and content, for an exam its problems list too."""
    parts = ['<!DOCTYPE html>\n<html><head><meta charset="utf-8"><title>%s</title></head><body>' % html.escape(title(text)),
             '<h1>%s</h1>' % html.escape(title(text)), render(block(text, 'content'))[0]]
    if '@exam@' in text:
        problems = exam_problems(opts, text)
        parts.append('<h2>Problems</h2><ol>%s</ol>' % ''.join(
            '<li>%s%s</li>' % (html.escape(n), '' if p else ' (not found)') for n, p in problems))
        for _, p in problems:
            if p and opts.get('fullexam') == 'True':
                problem = read(p)
                parts.append('<h2>%s</h2>%s' % (html.escape(title(problem)), render(block(problem, 'content'))[0]))
    target = os.path.join(opts['output'], opts['debugname'])
    with open(target, 'w', encoding='utf-8') as f:
        f.write('\n'.join(parts) + '\n</body></html>\n')
    log(opts, 'preview written: ' + target)


def compile_quiz(opts, text, path):
    """Writes <output>/<input name>.xml: one Moodle question per problem."""
    if '@exam@' in text:
        log(opts, 'exam "%s": %s instances asked, the stand-in writes each problem once' % (title(text), block(text, 'instances') or '1'))
        sources = [read(p) for _, p in exam_problems(opts, text) if p]
    else:
        sources = [text]
    quiz = ET.Element('quiz')
    for problem in sources:
        tolerance = config(problem).get('tolerance', CFG.get('zalsadex', 'tolerance', fallback='0.001'))
        body, fields = render(block(problem, 'content'), tolerance)
        question = ET.SubElement(quiz, 'question', type='cloze' if fields else 'description')
        ET.SubElement(ET.SubElement(question, 'name'), 'text').text = title(problem)
        ET.SubElement(ET.SubElement(question, 'questiontext', format='html'), 'text').text = body
        log(opts, 'question "%s": %d answer field(s)' % (title(problem), fields))
    ET.indent(quiz)
    target = os.path.join(opts['output'], os.path.splitext(os.path.basename(path))[0] + '.xml')
    ET.ElementTree(quiz).write(target, encoding='UTF-8', xml_declaration=True)
    log(opts, 'quiz written: %s (%d questions)' % (target, len(sources)))


def main():
    sys.stdout.reconfigure(errors='replace')
    opts, infile = parse_args(sys.argv[1:])
    if 'start-matlab-daemon' in opts or 'stop-matlab-daemon' in opts:
        print('zalsadex %s: no Matlab daemon in the stand-in' % VERSION)
        return
    log(opts, 'zalsadex %s: %s' % (VERSION, ' '.join(sys.argv[1:])))
    if not infile or not os.path.isfile(infile):
        log(opts, 'input file not found: %s' % infile)
        sys.exit(1)
    folder = os.path.dirname(os.path.abspath(infile))
    opts.setdefault('output', folder)
    opts.setdefault('problems', folder)
    text = read(infile)
    if opts.get('debug') == 'True' and opts.get('debugname'):
        preview(opts, text)
    else:
        compile_quiz(opts, text, infile)
