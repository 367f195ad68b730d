// Sending the newsletter from the Newsletter tab; the host writes each message to <data>/outbox/.
import { test, before, after, beforeEach } from 'node:test';
import assert from 'node:assert/strict';
import { readFileSync, readdirSync, rmSync, existsSync } from 'node:fs';
import { join } from 'node:path';
import { openAdmin } from './helpers/host.mjs';

let host, page, errors, close;
before(async () => {
  ({ host, page, errors, close } = await openAdmin());
  await page.waitForSelector('#News h4.Date:not(:empty)');
});
after(() => close?.());
const outbox = () => join(host.dataDir, 'outbox');
beforeEach(() => rmSync(outbox(), { recursive: true, force: true }));

// Headers and parts of one multipart/related message: [{ headers, body }], body decoded from base64.
function readMail(file) {
  const text = readFileSync(file, 'utf8');
  const head = (block) => Object.fromEntries(block.split('\r\n').map((l) => [l.slice(0, l.indexOf(':')).toLowerCase(), l.slice(l.indexOf(':') + 2)]));
  const top = head(text.slice(0, text.indexOf('\r\n\r\n')));
  const boundary = /boundary="([^"]+)"/.exec(top['content-type'])[1];
  const parts = text.split('--' + boundary).slice(1, -1).map((p) => {
    const at = p.indexOf('\r\n\r\n');
    return { headers: head(p.slice(2, at)), body: Buffer.from(p.slice(at + 4).replace(/\s/g, ''), 'base64') };
  });
  return { top, parts, html: parts[0].body.toString('utf8') };
}
const mails = () => readdirSync(outbox()).sort().map((f) => readMail(join(outbox(), f)));
const group = (name) => readFileSync(join(host.dataDir, 'db/newsletter', name + '.txt'), 'utf8')
  .split('\n').map((l) => l.trim().replace(/;$/, '')).filter((l) => l);

async function openPanel() {
  await page.click('#TabNewsLetter button:has-text("Send")');
  await page.waitForSelector('div.PnxPop #SendPanel');
  return page.$$eval('#SendPanel button', (bs) => bs.map((b) => b.innerText.replace(/\s+/g, ' ').trim()));
}
async function sendWith(label) {
  await page.click(`#SendPanel button:has-text("${label}")`);
  assert.equal(await page.textContent('div.NsbSpinner div.NsbSpinnerMsg'), 'Sending Emails');
  await page.waitForSelector('div.NsbSpinner', { state: 'detached' });
  assert.equal(await page.$('div.PnxPop'), null);
}

test('test send: one message per address of Test.txt with the inlined newsletter', async () => {
  assert.deepEqual(await openPanel(),
    ['test send only to us ~ test receipient list ~', 'send now to all YesPlayLove reciepients', 'cancel']);
  await sendWith('test send only to us');
  const sent = mails();
  assert.deepEqual(sent.map((m) => m.top.to).sort(), group('Test').sort());
  for (const m of sent) {
    assert.equal(m.top.from, 'players@newsletter.example');
    assert.equal(m.top.subject, 'Game Portal News');
    assert.match(m.top['content-type'], /^multipart\/related;/);
    assert.equal(m.parts.length, 1);
  }
  const html = sent[0].html;
  for (const h of ['Play Love News', 'Spring Games Begin', 'Kid Play Love Saturdays', 'Volunteers Wanted'])
    assert.ok(html.includes(h + '</h'), h);
  // every heading and paragraph carries its style inline, margins folded into padding
  const tags = [...html.matchAll(/<(h[1-6]|p) [^>]*style="([^"]*)"/g)];
  assert.equal(tags.length, 9);
  for (const [, tag, style] of tags) {
    assert.match(style, /font-family: /, tag);
    assert.match(style, /(^|; )margin: 0px;/, tag);
  }
  assert.match(html, /<h2 [^>]*style="[^"]*padding: 16px 0px 8px;/);
  // the floated image is aligned; the background is the plain URL without InlineImages
  assert.match(html, /<img [^>]*style="float: left;[^"]*" align="left">/);
  assert.ok(!html.includes('cid:'));
  assert.deepEqual(errors, []);
});

test('with InlineImages the background goes as the bgimg part; send to all mails YesPlayLove', async () => {
  await openPanel();
  await page.evaluate(() => { TelteTix.Emailize.Instance.InlineImages = true; });
  await sendWith('send now to all');
  const sent = mails();
  assert.deepEqual(sent.map((m) => m.top.to).sort(), group('YesPlayLove').sort());
  for (const { parts, html } of sent) {
    assert.equal(parts.length, 2);
    assert.match(parts[1].headers['content-type'], /^image\/jpeg; name="bgimg.jpg"/);
    assert.equal(parts[1].headers['content-id'], '<bgimg>');
    assert.match(parts[1].headers['content-disposition'], /^inline;/);
    assert.deepEqual(parts[1].body.subarray(0, 2), Buffer.from([0xff, 0xd8]));
    assert.match(html, /^<body style="background: url\('cid:bgimg'\);/);
    assert.match(html, /<table id="News"[^>]* background="cid:bgimg"/);
  }
});

test('cancel closes the panel and sends nothing', async () => {
  await openPanel();
  await page.click('#SendPanel button:has-text("cancel")');
  assert.equal(await page.$('div.PnxPop'), null);
  await page.waitForTimeout(1500);
  assert.equal(existsSync(outbox()), false);
  assert.equal(await page.$('div.NsbSpinner'), null);
});
